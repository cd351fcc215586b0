/*
 * Detects a file's format from its first bytes, and builds or reads the UBIN and PACK containers.
 * GetFormat and the header readers check tags written by WriteTag, so the big-endian tag writer
 * and GetFileTag must stay in step. BinaryEncode compresses and then encrypts the body behind a
 * 16-byte header. BinaryDecode checks the stored body size against the buffer and then undoes
 * those steps in reverse order. PACK reading is split in two, so a caller can parse the 16-byte
 * header first and then the info block it announces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// ファイル形式の判定と、独自形式の作成・展開。
///
/// UBIN (1ファイル): ヘッダー16バイト + 本体
///   0  "UBIN"
///   4  version  (uint16 LE) = 1
///   6  options  (uint16 LE)  bit0: 本体を zip 圧縮 (sysZip.Compress、パスワードは GetZipPass)
///                             bit1: 本体を共有鍵で AES 暗号化 (圧縮の後)
///   8  元データの長さ (int32 LE)
///   12 本体の長さ (int32 LE)
///
/// PACK (複数ファイルの入れ物。sysAssetLoader.LoadPack が読む):
///   ヘッダー PACKING_HEADERSIZE(16) バイト: "PACK", version (int32 LE) = 1, 件数 num (int32 LE), 予約 (int32)
///   続いて num 件の情報 各 PACKING_INFOSIZE(80) バイト:
///     名前 64バイト (UTF-8、0 詰め。例 "chara_settings.txt")、offset (int64 LE、ファイル先頭から)、length (int32 LE)、予約 (int32)
///   各本体は UBIN 形式。
/// </summary>
public class sysFileUtil
{
	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// ファイル形式 (ダウンロードキャッシュの format に保存される)
	/// </summary>
	public enum FileFormat : int
	{
		/// <summary>
		/// These numbers are saved with cached downloads, so changing a value would make saved
		/// entries read as a different format.
		/// </summary>
		UNKNOWN			= 0,	// 不明(テキストなど)
		ASSETBUNDLE		= 1,	// アセットバンドル (WWW で読む): Unity の形式、またはエンジン代替の zip 形式
		UBIN			= 2,	// 独自バイナリ
		PACK			= 3,	// 独自パック
		GZIP			= 4,
		PNG				= 5,
	}

	/// <summary>
	/// UBIN の作成オプション
	/// </summary>
	[Flags]
	public enum Options : int
	{
		NONE			= 0,
		ZIP_COMPRESS	= 1 << 0,	// zip 圧縮
		ENCRYPT			= 1 << 1,	// 暗号化 (鍵がある時だけ付く)
	}

	/// <summary>
	/// UBIN のヘッダー
	/// </summary>
	public class FileHeader
	{
		public int		tag;
		public int		version;
		public Options	options;
		public int		originalSize;
		public int		bodySize;
	}

	/// <summary>
	/// PACK のヘッダー
	/// </summary>
	public class PackHeader
	{
		public int			tag;
		public int			version;
		public int			num;
		public PackInfo[]	list;

		/// <summary>名前で情報を探す (大文字小文字は区別しない)</summary>
		public PackInfo GetInfo( string name )
		{
			if( list == null || name == null ) return null;
			for( int i = 0; i < list.Length; i ++ )
			{
				if( list[i] != null && string.Equals( list[i].name, name, StringComparison.OrdinalIgnoreCase ) ) return list[i];
			}
			return null;
		}
	}

	/// <summary>
	/// PACK 内の1ファイルの情報
	/// </summary>
	public class PackInfo
	{
		public string	name = string.Empty;
		public long		offset;
		public int		length;
	}

	/// <summary>
	/// zip のローカルヘッダー (先頭のエントリ)
	/// </summary>
	public class ZipHeader
	{
		public bool		isPass;		// 暗号化されている
		public string	name = string.Empty;
	}

	//------------------------------------------------------------------------------------------------------------
	// 先頭4バイトをビッグエンディアンで読んだタグ
	public static int		UBIN_TAG		= 0x5542494E;	// "UBIN"
	public static int		PACKING_TAG		= 0x5041434B;	// "PACK"
	public static int		ZIP_TAG			= 0x504B0304;	// "PK\x03\x04"
	public static long		GZIP_TAG		= 0x1F8B0000L;	// 1F 8B (上位16bit)

	// 先頭8バイトをリトルエンディアンで読んだアセットバンドルのタグ
	public static long		UNITYWEB		= ToTag64( "UnityWeb" );
	public static long		UNITYRAW		= ToTag64( "UnityRaw" );
	/// <summary>
	/// The trailing zero pads the text to eight bytes, which BitConverter.ToInt64 in ToTag64 needs.
	/// Both these tags and GetFormat use BitConverter, so they agree with each other whatever the
	/// machine's byte order.
	/// </summary>
	public static long		UNITYFS			= ToTag64( "UnityFS\0" );

	public static int		UBIN_HEADERSIZE		= 16;
	public static int		PACKING_HEADERSIZE	= 16;
	public static int		PACKING_INFOSIZE	= 80;
	/// <summary>
	/// One info entry is 64 name bytes, 8 offset bytes, 4 length bytes and 4 reserved bytes: 64 + 8
	/// + 4 + 4 = 80, which is PACKING_INFOSIZE.
	/// </summary>
	private const int		PACKING_NAMESIZE	= 64;

	//============================================================================================================
	private static long ToTag64( string text )
	{
		byte[] bytes = Encoding.ASCII.GetBytes( text );
		return BitConverter.ToInt64( bytes, 0 );
	}

	/// <summary>先頭4バイトのタグ(ビッグエンディアン)。4バイトに満たなければ 0</summary>
	public static int GetFileTag( byte[] bytes )
	{
		if( bytes == null || bytes.Length < 4 ) return 0;
		// Byte 0 is the most significant, matching WriteTag, so a tag constant reads in the same
		// order as its bytes in the file.
		return (bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3];
	}

	/// <summary>ファイル形式の判定</summary>
	public static FileFormat GetFormat( byte[] bytes )
	{
		// The eight-byte asset bundle tags are tested first. The four-byte tags follow in the
		// order UBIN, PACK, zip, gzip and then PNG.
		if( bytes == null || bytes.Length < 4 ) return FileFormat.UNKNOWN;
		if( bytes.Length >= 8 )
		{
			long tag64 = BitConverter.ToInt64( bytes, 0 );
			if( tag64 == UNITYWEB || tag64 == UNITYRAW || tag64 == UNITYFS ) return FileFormat.ASSETBUNDLE;
		}
		int tag = GetFileTag( bytes );
		if( tag == UBIN_TAG ) return FileFormat.UBIN;
		if( tag == PACKING_TAG ) return FileFormat.PACK;
		// zip はそのまま保存されたリソース = エンジン代替のアセットバンドル
		if( tag == ZIP_TAG ) return FileFormat.ASSETBUNDLE;
		// Only the top two bytes are compared: a tag of 0x1F8B0800 masks to 0x1F8B0000 and is
		// reported as GZIP.
		if( (tag & 0xFFFF0000) == GZIP_TAG ) return FileFormat.GZIP;
		if( bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4e && bytes[3] == 0x47 ) return FileFormat.PNG;
		return FileFormat.UNKNOWN;
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>zip の先頭エントリのヘッダー</summary>
	public static ZipHeader GetZipHeader( byte[] bytes )
	{
		ZipHeader header = new ZipHeader();
		// Offsets follow the zip local file header: flags at 6, name length at 26, name from 30.
		// Input that is too short or not a zip returns a header with isPass false and the default
		// name, not null.
		if( bytes == null || bytes.Length < 30 || GetFileTag( bytes ) != ZIP_TAG ) return header;
		int flags = BitConverter.ToUInt16( bytes, 6 );
		int nameLength = BitConverter.ToUInt16( bytes, 26 );
		header.isPass = (flags & 0x0001) != 0;
		// The name is read only if it fits inside the buffer; otherwise the default stays.
		if( 30 + nameLength <= bytes.Length ) header.name = Encoding.UTF8.GetString( bytes, 30, nameLength );
		return header;
	}

	/// <summary>UBIN のヘッダー。UBIN でなければ null</summary>
	public static FileHeader GetFileHeader( byte[] bytes )
	{
		// Fields are read with BitConverter in the layout BinaryEncode writes. Version and sizes
		// are not checked here; BinaryDecode checks bodySize.
		if( bytes == null || bytes.Length < UBIN_HEADERSIZE || GetFileTag( bytes ) != UBIN_TAG ) return null;
		FileHeader header = new FileHeader();
		header.tag = UBIN_TAG;
		header.version = BitConverter.ToUInt16( bytes, 4 );
		header.options = (Options)BitConverter.ToUInt16( bytes, 6 );
		header.originalSize = BitConverter.ToInt32( bytes, 8 );
		header.bodySize = BitConverter.ToInt32( bytes, 12 );
		return header;
	}

	/// <summary>
	/// UBIN を作る。ZIP_COMPRESS なら zip 圧縮(pass があればパスワード付き)し、鍵があれば暗号化する
	/// </summary>
	public static byte[] BinaryEncode( string pass, sysCipher.SharedKey key, byte[] src, Options options )
	{
		if( src == null ) return null;
		byte[] body = src;
		// Compression comes before encryption so that it works on the plain data; BinaryDecode
		// reverses this order.
		if( (options & Options.ZIP_COMPRESS) != 0 )
		{
			body = sysZip.Compress( pass, body );
			if( body == null ) return null;
		}
		// The ENCRYPT bit is set or cleared by whether a key was given, whatever the caller passed
		// in options.
		if( key != null )
		{
			body = new sysCipher( key ).Encrypt( body );
			options |= Options.ENCRYPT;
		}
		else
		{
			options &= ~Options.ENCRYPT;
		}

		byte[] result = new byte[UBIN_HEADERSIZE + body.Length];
		WriteTag( result, 0, UBIN_TAG );
		WriteUInt16( result, 4, 1 );
		WriteUInt16( result, 6, (int)options );
		// originalSize is the input length before compression or encryption, and the body length
		// is what follows the header. Example: a 1000-byte input whose processed body is 400 bytes
		// gives a 416-byte result.
		WriteInt32( result, 8, src.Length );
		WriteInt32( result, 12, body.Length );
		Buffer.BlockCopy( body, 0, result, UBIN_HEADERSIZE, body.Length );
		return result;
	}

	/// <summary>
	/// UBIN を元に戻す。暗号化されていて鍵が無い、または壊れていれば null
	/// </summary>
	public static byte[] BinaryDecode( FileHeader header, string pass, sysCipher.SharedKey key, byte[] src )
	{
		if( header == null || src == null ) return null;
		int size = header.bodySize;
		// Example: a 100-byte src claiming bodySize 90 needs 16 + 90 = 106 bytes, so it returns
		// null instead of reading past the end.
		if( size < 0 || UBIN_HEADERSIZE + size > src.Length ) return null;

		byte[] body = new byte[size];
		Buffer.BlockCopy( src, UBIN_HEADERSIZE, body, 0, size );
		try {
			// Decryption failures are caught and returned as null; failures inside decompression
			// are not caught here.
			if( (header.options & Options.ENCRYPT) != 0 )
			{
				if( key == null ) return null;
				body = new sysCipher( key ).Decrypt( body );
			}
		}
		catch( Exception e ) {
			appDebugMenu.LogError( "sysFileUtil decrypt failed > " + e.Message );
			return null;
		}
		if( (header.options & Options.ZIP_COMPRESS) != 0 )
		{
			// The password is passed only when the zip's first entry sets its encrypted flag;
			// otherwise null is given.
			ZipHeader zipHeader = GetZipHeader( body );
			body = sysZip.Decompress( zipHeader.isPass ? pass : null, body );
		}
		return body;
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>
	/// PACK のヘッダー。headerOnly なら情報の一覧は読まない(続く PACKING_INFOSIZE*num バイトを GetPackInfoHeader で読む)
	/// </summary>
	public static PackHeader GetPackHeader( byte[] bytes, bool headerOnly )
	{
		if( bytes == null || bytes.Length < PACKING_HEADERSIZE || GetFileTag( bytes ) != PACKING_TAG ) return null;
		PackHeader header = new PackHeader();
		header.tag = PACKING_TAG;
		header.version = BitConverter.ToInt32( bytes, 4 );
		header.num = BitConverter.ToInt32( bytes, 8 );
		// The whole info block must fit: with num 3 the buffer needs 16 + 80 × 3 = 256 bytes. If
		// it is shorter, list stays null even when headerOnly is false.
		if( !headerOnly && bytes.Length >= PACKING_HEADERSIZE + PACKING_INFOSIZE * header.num )
		{
			byte[] info = new byte[PACKING_INFOSIZE * header.num];
			Buffer.BlockCopy( bytes, PACKING_HEADERSIZE, info, 0, info.Length );
			header.list = GetPackInfoHeader( header, info );
		}
		return header;
	}

	/// <summary>PACK の情報一覧 (bytes は情報部分だけ)</summary>
	public static PackInfo[] GetPackInfoHeader( PackHeader header, byte[] bytes )
	{
		if( header == null || bytes == null ) return null;
		// Clamps to the entries the buffer actually holds. For example, num 5 with 200 bytes reads
		// 2 entries, so list may be shorter than header.num.
		int num = Math.Min( header.num, bytes.Length / PACKING_INFOSIZE );
		PackInfo[] list = new PackInfo[num];
		for( int i = 0; i < num; i ++ )
		{
			int pos = i * PACKING_INFOSIZE;
			// The name runs to the first zero byte or the full 64 bytes, whichever comes first.
			int nameLength = 0;
			while( nameLength < PACKING_NAMESIZE && bytes[pos + nameLength] != 0 ) nameLength ++;

			PackInfo info = new PackInfo();
			info.name = Encoding.UTF8.GetString( bytes, pos, nameLength );
			// The offset follows the 64 name bytes and the length follows the 8-byte offset; the
			// last 4 bytes of each entry are skipped.
			info.offset = BitConverter.ToInt64( bytes, pos + PACKING_NAMESIZE );
			info.length = BitConverter.ToInt32( bytes, pos + PACKING_NAMESIZE + 8 );
			list[i] = info;
		}
		return list;
	}

	//------------------------------------------------------------------------------------------------------------
	/// <summary>テキストファイルの書き出し (フォルダも作る)</summary>
	public static void Write( string path, string text )
	{
		string directory = Path.GetDirectoryName( path );
		// A path with no directory part skips folder creation.
		if( !string.IsNullOrEmpty( directory ) && !Directory.Exists( directory ) ) Directory.CreateDirectory( directory );
		// The file is written as UTF-8 without a byte order mark, and null text produces an empty
		// file.
		File.WriteAllText( path, (text != null) ? text : string.Empty, new UTF8Encoding( false ) );
	}

	//------------------------------------------------------------------------------------------------------------
	private static void WriteTag( byte[] dst, int pos, int tag )
	{
		// Big-endian, so the tag bytes are in the order GetFileTag reads them.
		dst[pos + 0] = (byte)(tag >> 24);
		dst[pos + 1] = (byte)(tag >> 16);
		dst[pos + 2] = (byte)(tag >> 8);
		dst[pos + 3] = (byte)tag;
	}

	private static void WriteUInt16( byte[] dst, int pos, int value )
	{
		// Little-endian, the order BitConverter reads on little-endian machines. Only the low 16
		// bits of value are stored.
		dst[pos + 0] = (byte)value;
		dst[pos + 1] = (byte)(value >> 8);
	}

	private static void WriteInt32( byte[] dst, int pos, int value )
	{
		dst[pos + 0] = (byte)value;
		dst[pos + 1] = (byte)(value >> 8);
		dst[pos + 2] = (byte)(value >> 16);
		dst[pos + 3] = (byte)(value >> 24);
	}
}
//============================================================================================================
//end.
