/*
 * Static string helpers: one formats an integer price in space-separated thousands, one builds a
 * lowercase hex MD5 digest of a string with a suffix appended, one gives the current time in whole
 * seconds as text, and one escapes a URL with spaces as %20 instead of '+'.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
	public static class StringUtils
	{
		/* Tools */
		public static string formatPrice(int pPrice)
		{
			int M = pPrice / 1000000;
			pPrice -= M * 1000000;

			int K = pPrice / 1000;
			pPrice -= K * 1000;
			// Example: 1002003 gives M=1, K=2, remainder 3, so the result is "1 002 003"; D3 pads
			// the inner groups to three digits, while the leading group stays unpadded.
			if (M > 0) return M.ToString() + " " + string.Format("{0:D3}", K) + " " + string.Format("{0:D3}", pPrice);
			if (K > 0) return K.ToString() + " " + string.Format("{0:D3}", pPrice);
			
			
			return pPrice.ToString();
		}

		public static string Md5Sum(string strToEncrypt, string pSole)
		{
			UTF8Encoding ue = new UTF8Encoding();
			byte[] bytes = ue.GetBytes(strToEncrypt + pSole);

			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			byte[] hashBytes = md5.ComputeHash(bytes);

			string hashString = string.Empty;

			for (int i = 0; i < hashBytes.Length; i++)
			{
				// Each byte becomes two lowercase hex digits, so 16 bytes give 32 characters.
				hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
			}

			return hashString.PadLeft(32, '0');
		}



		public static string time
		{
			// Ticks count 100-nanosecond steps, so dividing by 10,000,000 gives whole seconds.
			get { return (DateTime.Now.Ticks / (int)10e6).ToString(); }
		}

		public static string EscapeURL(string url)
		{
			return WWW.EscapeURL(url).Replace("+", "%20");
		}

	}

}
