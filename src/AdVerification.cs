using System;
using System.Security.Cryptography;
using System.Text;


public static class AdVerification {
	public static string GetHash(string adId, string protectedDeviceId)
	{
		//STEP 1.  Create an MD5 instance, used to compute a 128-bit MD5 hash value.
		MD5 md5 = MD5.Create();

		//STEP 2.  Convert the input string to a byte array and compute the hash.
		byte[] data = Encoding.ASCII.GetBytes(adId + protectedDeviceId);

		byte[] hash = md5.ComputeHash(data);

		//STEP 3.  Create a new Stringbuilder to collect hash bytes and format them.
		StringBuilder sBuilder = new StringBuilder(hash.Length * 2);

		//STEP 4. Loop through each byte of the hashed data and format each one as a hexadecimal string.
		for (int i = 0; i < hash.Length; i++)
		{
			sBuilder.Append(hash[i].ToString("X2"));
		}

		//STEP 5.  Return the hexadecimal string.
		return sBuilder.ToString();
	}
	
	public static bool IsHashValid(string adId, string protectedDeviceId, string hash)
	{
		return GetHash(adId, protectedDeviceId) == hash;
	}
}
