/*
 * Supplies Shift JIS (code page 932) and UTF-8 encodings and re-encodes a string from one encoding
 * to another.
 */
using System;
using System.Text;

/// <summary> 文字列エンコード用クラス </summary>
public static class SsEncoding
{
	/// <summary> Shift JIS </summary>
	public static Encoding SJIS
	{
		get { return Encoding.GetEncoding(932); }
	}

	/// <summary> UTF-8 </summary>
	public static Encoding UTF8
	{
		get { return Encoding.GetEncoding("utf-8"); }
	}

	/// <summary> 文字列エンコードを変換する </summary>
	public static string ConvertTo(Encoding srcEnc, Encoding dstEnc, string srcStr)
	{
		byte[] srcBytes = srcEnc.GetBytes(srcStr);
		// The string is encoded with srcEnc, converted to dstEnc bytes, then decoded with dstEnc.
		byte[] dstBytes = Encoding.Convert(srcEnc, dstEnc, srcBytes);
		char[] dstChars = new char[dstEnc.GetCharCount(dstBytes, 0, dstBytes.Length)];
		dstEnc.GetChars(dstBytes, 0, dstBytes.Length, dstChars, 0);
		return new string(dstChars);
	}
}
