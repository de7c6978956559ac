/*
 * Creates and verifies keys of 23 characters in four dash-separated groups of five base-32
 * characters. CreateKey packs MD5 bytes of the name and the four bytes of a seed into three 32-bit
 * words, then encodes them with a mode of 0 to 3. CheckKey decodes a key, takes the seed back out
 * of it and regenerates the key for the name; the two strings must match exactly. GetMode only
 * decodes the key.
 */
using System;
using System.Security.Cryptography;
using System.Text;
namespace com.Jallalia.MediaBridge
{
	public class KeyCheck
	{

		public static string CreateKey(string name, uint mode, uint seed)
		{

			MD5 x = MD5.Create();
			// The bytes hashed depend on the system's default encoding, so names with non-ASCII
			// characters may hash differently on other machines.
			byte[] hash = x.ComputeHash(Encoding.Default.GetBytes(name));

			uint[] hashint = new uint[hash.Length];
			for (int i = 0; i < hash.Length; i++)
				hashint[i] = (uint)hash[i];

			// value1 takes hash byte 0, seed byte 3, hash byte 3 and seed byte 2, from high to
			// low. value2 takes seed byte 1, hash byte 2, seed byte 0 and hash byte 4. value3
			// holds hash bytes 5 to 8.
			uint value1 = (hashint[0] << 24) | (((seed >> 24)&0xff) << 16) | (hashint[3] <<  8) | (((seed >> 16)&0xff) << 0);
			uint value2 = (((seed >>  8)&0xff) << 24) | (hashint[2] << 16) | (((seed >>  0)&0xff) <<  8) | (hashint[4] <<  0);
			uint value3 = (hashint[5] << 24) | (hashint[6] << 16) | (hashint[7] <<  8) | (hashint[8] <<  0);

			return itob32s(value1, value2, value3, mode);
		}

		public static bool CheckKey(string name, string key)
		{
			uint a = 0, b = 0, c = 0, mode = 0;
			if (!ab32stoi(key, ref a, ref b, ref c, ref mode))
				return false;
			// GetSeed undoes the seed placement above. Because the comparison is exact and
			// encoding writes only uppercase, a key typed in lowercase decodes but fails here.
			string key2 = KeyCheck.CreateKey(name, mode, GetSeed(a, b));
			return key2 != null && key2.Equals(key);
		}

		public static uint GetMode(string key)
		{
			uint a = 0, b = 0, c = 0, mode = 0;
			ab32stoi(key, ref a, ref b, ref c, ref mode);
			return mode;
		}

		/// <summary>
		/// 'A'–'Z' and 'a'–'z' map to 0–25, and '2'–'7' map to 26–31. Any other character gives 0,
		/// the same as 'A'.
		/// </summary>
		private static uint ab32toi(char str)
		{
			if (str >= 'A' && str <= 'Z')
				return ((uint)str) - ((uint)'A');
			if (str >= 'a' && str <= 'z')
				return ((uint)str) - ((uint)'a');
			if (str >= '2' && str <= '7')
				return ((uint)str) - ((uint)'2') + 26;
			return 0; // error
		}

		private static bool ab32stoi(string str, ref uint value1, ref uint value2, ref uint value3, ref uint mode)
		{
			if (str.Length != 23 || str[5] != '-' || str[11] != '-' || str[17] != '-')
				return false;
			uint val0 = ab32toi(str[0]);
			uint val1 = ab32toi(str[1]);
			uint val2 = ab32toi(str[2]);
			uint val3 = ab32toi(str[3]);
			uint val4 = ab32toi(str[4]);
			uint val5 = ab32toi(str[6]);
			uint val6 = ab32toi(str[7]);
			uint val7 = ab32toi(str[8]);
			uint val8 = ab32toi(str[9]);
			uint val9 = ab32toi(str[10]);
			uint val10 = ab32toi(str[12]);
			uint val11 = ab32toi(str[13]);
			uint val12 = ab32toi(str[14]);
			uint val13 = ab32toi(str[15]);
			uint val14 = ab32toi(str[16]);
			uint val15 = ab32toi(str[18]);
			uint val16 = ab32toi(str[19]);
			uint val17 = ab32toi(str[20]);
			uint val18 = ab32toi(str[21]);
			uint val19 = ab32toi(str[22]);
			// Six characters give 30 bits of value1 and value2 each; their top 2 bits come from
			// the low bits of character 21. value3 draws its top bits from character 22.
			value1 = ((val18 & 0x03) << 30) | (val0 << 25) | (val1 << 20) | (val2 << 15) | (val3 << 10) | (val4 <<  5) | (val5 <<  0);
			value2 = (((val18 >> 2) & 0x03) << 30) | (val6 << 25) | (val7 << 20) | (val8 << 15) | (val9 << 10) | (val10 <<  5) | (val11 <<  0);
			value3 = ((val19 & 0x03) << 30) | (val12 << 25) | (val13 << 20) | (val14 << 15) | (val15 << 10) | (val16 <<  5) | (val17 <<  0);
			// Mode bit 0 is bit 4 of character 21, and bits 1–3 come from bits 2–4 of character
			// 22. A decoded mode above 3 makes CreateKey return null, so CheckKey rejects such
			// keys.
			mode = ((val18 >> 4) & 1) | ((val19 >> 1) & 14);
			return true;
		}

		private static uint GetSeed(uint valu1, uint valu2)
		{
			return (((valu1 >> 16)&0xff) << 24) | 
				(((valu1 >> 0)&0xff) << 16) | 
				(((valu2 >> 24)&0xff) <<  8) | 
				(((valu2 >> 8)&0xff) <<  0);
		}

		/// <summary>
		/// Every caller here passes a value below 32, so the blank for other values is not produced
		/// by this class.
		/// </summary>
		private static char itob32(uint value)
		{
			if (value >= 26 && value <= 31)
				return (char)(value - 26 + '2');
			if (value >= 0 && value < 26)
				return (char)(value + 'A');
			return ' '; // error
		}

		/// <summary>
		/// For mode 3, bit 0 sets bit 4 of character 21, and mode &amp; 14 = 2 becomes value 4 in
		/// character 22.
		/// </summary>
		private static string itob32s(uint value1, uint value2, uint value3, uint mode)
		{
			if (mode > 3)
				return null; // error
			char[] str = new char[23];
			str[5] = str[11] = str[17] = '-';
			str[0] = itob32((value1 >> 25) & 0x1f);
			str[1] = itob32((value1 >> 20) & 0x1f);
			str[2] = itob32((value1 >> 15) & 0x1f);
			str[3] = itob32((value1 >> 10) & 0x1f);
			str[4] = itob32((value1 >>  5) & 0x1f);
			str[6] = itob32((value1 >>  0) & 0x1f);
			str[7] = itob32((value2 >> 25) & 0x1f);
			str[8] = itob32((value2 >> 20) & 0x1f);
			str[9] = itob32((value2 >> 15) & 0x1f);
			str[10] = itob32((value2 >> 10) & 0x1f);
			str[12] = itob32((value2 >>  5) & 0x1f);
			str[13] = itob32((value2 >>  0) & 0x1f);
			str[14] = itob32((value3 >> 25) & 0x1f);
			str[15] = itob32((value3 >> 20) & 0x1f);
			str[16] = itob32((value3 >> 15) & 0x1f);
			str[18] = itob32((value3 >> 10) & 0x1f);
			str[19] = itob32((value3 >>  5) & 0x1f);
			str[20] = itob32((value3 >>  0) & 0x1f);
			str[21] = itob32(((value1 >> 30) & 0x3) | (((value2 >> 30) & 0x3) << 2) | ((mode & 1) << 4));
			str[22] = itob32(((value3 >> 30) & 0x3) | ((mode & 14) << 1));
			return new string(str);
		}
	}
}
