/*
 * Encrypts and decrypts with AES in CBC mode and PKCS7 padding, using a key object that holds the
 * key and IV. CreateSharedKey derives both from one text: a SHA-256 hash gives a 32-byte key and
 * an MD5 hash gives a 16-byte IV. With a null Key every method returns its input unchanged. The
 * string methods carry ciphertext as Base64 over UTF-8 text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// 共有鍵による Rijndael(AES) の暗号化・復号。鍵が無い(null)時は暗号化せずそのまま通す
/// </summary>
public class sysCipher
{
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// 共有鍵 (鍵とIV)
	/// </summary>
	public class SharedKey
	{
		public byte[] key;		// 256bit
		public byte[] iv;		// 128bit

		public SharedKey( byte[] _key, byte[] _iv )
		{
			key = _key;
			iv = _iv;
		}
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>鍵</summary>
	public SharedKey Key = null;

	//============================================================================================================
	public sysCipher()
	{
	}

	public sysCipher( SharedKey key )
	{
		Key = key;
	}

	/// <summary>
	/// 鍵文字列から共有鍵を作る。文字列が無ければ null (暗号化しない)
	/// </summary>
	public static SharedKey CreateSharedKey( string keyText )
	{
		if( string.IsNullOrEmpty( keyText ) ) return null;
		byte[] src = Encoding.UTF8.GetBytes( keyText );
		// SHA-256 yields 32 bytes, so AES runs with a 256-bit key. MD5 yields 16 bytes, which
		// matches the AES block size needed for the IV.
		return new SharedKey( SHA256.HashData( src ), MD5.HashData( src ) );
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>文字列を暗号化して Base64 にする。鍵が無ければそのまま返す</summary>
	public string EncryptRijndael( string text )
	{
		// A null text also passes through unchanged, even when a key is set.
		if( Key == null || text == null ) return text;
		return Convert.ToBase64String( Encrypt( Encoding.UTF8.GetBytes( text ) ) );
	}

	/// <summary>Base64 の暗号文を復号する。鍵が無ければそのまま返す。復号できなければ null</summary>
	public string DecryptRijndael( string text )
	{
		if( Key == null || text == null ) return text;
		// Any failure, such as bad Base64, a wrong key or broken padding, returns null. Without a
		// key the input comes back instead, so null is reached only by a failed decryption or a
		// null input.
		try {
			return Encoding.UTF8.GetString( Decrypt( Convert.FromBase64String( text ) ) );
		}
		catch( Exception ) {
			return null;
		}
	}

	/// <summary>バイト列の暗号化。鍵が無ければそのまま返す</summary>
	public byte[] Encrypt( byte[] src )
	{
		if( Key == null || src == null ) return src;
		using( Aes aes = CreateAes() ) {
			// The IV is passed on each call instead of being stored on the Aes object. The using
			// block disposes the Aes instance after the one operation.
			return aes.EncryptCbc( src, Key.iv, PaddingMode.PKCS7 );
		}
	}

	/// <summary>バイト列の復号。鍵が無ければそのまま返す</summary>
	public byte[] Decrypt( byte[] src )
	{
		if( Key == null || src == null ) return src;
		using( Aes aes = CreateAes() ) {
			return aes.DecryptCbc( src, Key.iv, PaddingMode.PKCS7 );
		}
	}

	private Aes CreateAes()
	{
		Aes aes = Aes.Create();
		// Only the key is set here, because EncryptCbc and DecryptCbc take the IV as an argument.
		aes.Key = Key.key;
		return aes;
	}
}
//============================================================================================================
//end.
