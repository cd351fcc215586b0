/*
 * Compresses and expands data in memory with DotNetZip, for gzip and for zip with an optional
 * password. Each method returns null for null input. On an exception it logs through appDebugMenu
 * and returns null. Compress writes a single entry named "data", and the zip Decompress returns
 * the first non-directory entry, so the two round-trip.
 */
using System;
using System.IO;
using Ionic.Zip;
using Ionic.Zlib;

/// <summary>
/// zip / gzip の圧縮・展開 (DotNetZip)。失敗時は null を返す
/// </summary>
public class sysZip
{
	//------------------------------------------------------------------------------------------------------------
	// 圧縮時のエントリ名
	private const string ENTRY_NAME = "data";

	//============================================================================================================
	/// <summary>gzip の展開</summary>
	public static byte[] Decompress( byte[] src )
	{
		if( src == null ) return null;
		try {
			using( MemoryStream input = new MemoryStream( src ) )
			using( GZipStream gzip = new GZipStream( input, CompressionMode.Decompress ) )
			using( MemoryStream output = new MemoryStream() )
			{
				// The whole decompressed stream is buffered in memory before being returned.
				gzip.CopyTo( output );
				return output.ToArray();
			}
		}
		catch( Exception e ) {
			appDebugMenu.LogError( "sysZip gzip decompress failed > " + e.Message );
			return null;
		}
	}

	/// <summary>zip の展開 (最初のエントリ)。pass が null ならパスワード無し</summary>
	public static byte[] Decompress( string pass, byte[] src )
	{
		if( src == null ) return null;
		try {
			using( MemoryStream input = new MemoryStream( src ) )
			using( ZipFile zip = ZipFile.Read( input ) )
			{
				// Only the first file entry is read; an archive with no file entries falls through
				// and returns null.
				foreach( ZipEntry entry in zip )
				{
					if( entry.IsDirectory ) continue;
					using( MemoryStream output = new MemoryStream() )
					{
						// An empty password is treated like null, and the entry is extracted
						// without one.
						if( !string.IsNullOrEmpty( pass ) ) entry.ExtractWithPassword( output, pass );
						else entry.Extract( output );
						return output.ToArray();
					}
				}
			}
		}
		catch( Exception e ) {
			appDebugMenu.LogError( "sysZip zip decompress failed > " + e.Message );
		}
		return null;
	}

	/// <summary>zip に圧縮する (1エントリ)。pass が null ならパスワード無し</summary>
	public static byte[] Compress( string pass, byte[] src )
	{
		if( src == null ) return null;
		try {
			using( ZipFile zip = new ZipFile() )
			using( MemoryStream output = new MemoryStream() )
			{
				// Setting Password before AddEntry applies it to the entry added next.
				if( !string.IsNullOrEmpty( pass ) ) zip.Password = pass;
				zip.AddEntry( ENTRY_NAME, src );
				// Saved into the stream before ToArray, while both are still open.
				zip.Save( output );
				return output.ToArray();
			}
		}
		catch( Exception e ) {
			appDebugMenu.LogError( "sysZip zip compress failed > " + e.Message );
			return null;
		}
	}
}
//============================================================================================================
//end.
