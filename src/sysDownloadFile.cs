/*
 * Wraps a sysAssetDownloader.DownloadFile. The implicit conversion lets a DownloadFile be passed
 * wherever a sysDownloadFile is expected.
 */
using System;

/// <summary>
/// ダウンロード対象ファイルの情報 (sysAssetDownloader.DownloadFile をそのまま受け取れる)
/// </summary>
public class sysDownloadFile
{
	//------------------------------------------------------------------------------------------------------------
	private sysAssetDownloader.DownloadFile m_File;

	//============================================================================================================
	public sysDownloadFile( sysAssetDownloader.DownloadFile file )
	{
		m_File = file;
	}

	public static implicit operator sysDownloadFile( sysAssetDownloader.DownloadFile file )
	{
		// A null DownloadFile converts to a null wrapper rather than a wrapper around null, so
		// null checks on the result still work.
		return (file != null) ? new sysDownloadFile( file ) : null;
	}

	/// <summary>元の情報</summary>
	public sysAssetDownloader.DownloadFile file { get { return m_File; } }
}
//============================================================================================================
//end.
