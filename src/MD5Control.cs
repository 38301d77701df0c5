/*
 * Computes the MD5 digest of a file's contents and returns it as lowercase hex, using one shared
 * instance that GetInstance creates on first use. GetFileHash reports failure by returning an
 * empty string. The private GetMD5HashFromFile hashes the same way but throws instead.
 */
using System.Security.Cryptography;
using System;
using System.Text;
using System.IO;
using UnityEngine;


public class MD5Control
{
	private static MD5Control instance;

	public static MD5Control GetInstance()
	{
		if (instance == null)
		{
			instance = new MD5Control();
		}
		return instance;
	}


	public string GetFileHash(string filePath)
	{
		try
		{
			FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read);
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] retVal = md5.ComputeHash(file);
			file.Close();

			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < retVal.Length; i++)
			{
				// Each byte becomes two lowercase hex digits, so byte 10 gives "0a" and the
				// 16-byte digest gives a 32-character string.
				sb.Append(retVal[i].ToString("x2"));
			}
			return sb.ToString();
		}
		catch (Exception ex)
		{
			// Any error lands here, including a missing or unreadable file, and the caller sees
			// only the empty result.
			Console.WriteLine("GetMD5HashFromFile() fail, error:" + ex.Message);
			return "";
		}
	}

	private static string GetMD5HashFromFile(string fileName)
    {
        try
        {
            FileStream file = new FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }
        catch (Exception ex)
        {
            throw new Exception("GetMD5HashFromFile() fail, error:" + ex.Message);
        }
    }

}
