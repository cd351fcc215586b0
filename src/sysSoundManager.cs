/*
 * Tracks BGM, SE and voice playback. BGM goes through one looping AudioSource whose volume is
 * track volume × master BGM volume × a fade factor. Each SE or voice is a Channel record in a
 * list, with its remaining time. Update counts fades and channel timers down every frame, drops
 * channels whose time runs out and stops BGM when a fade ends. Clips are looked up in the
 * sysSoundSource component, which LoadSe and LoadVoice fill from bundles that the downloader must
 * already hold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// サウンド管理の基底 (appSoundManager の基底)。BGM は AudioSource で、SE とボイスはチャンネルで管理する。
/// 音は鳴らない: 再生はクリップの長さ(クリップが無ければ即時)で終わり、ループは止めるまで続く。
/// SE / ボイスのクリップはバンドル se_all / voice_all から読み込む。
/// </summary>
public class sysSoundManager : sysMonoSingleton<sysSoundManager>
{
	//------------------------------------------------------------------------------------------------------------
	/// <summary>無効なチャンネル</summary>
	public const int INVALID_CHANNEL = -1;

	// SE / ボイスのバンドル名
	private const string SE_BUNDLE = "se_all";
	private const string VOICE_BUNDLE = "voice_all";

	/// <summary>
	/// 再生中の SE / ボイス
	/// </summary>
	private class Channel
	{
		public int			id;
		public string		name;
		public AudioClip	clip;
		public float		volume;
		/// <summary>
		/// Seconds left; counted down only while the channel is neither paused nor looping, so a
		/// looping channel stays until it is stopped.
		/// </summary>
		public float		remain;		// 残り時間
		public bool			loop;
		public bool			pause;
	}

	//------------------------------------------------------------------------------------------------------------
	// 音源の一覧
	protected sysSoundSource	m_SourceUsed = null;

	private AudioSource			m_SourceBGM = null;
	private string				m_BGMName = string.Empty;
	private bool				m_BGMPlaying = false;
	private float				m_BGMVolume = 1.0f;
	/// <summary>
	/// Fade length in seconds; 0 means no fade is running, and ApplyVolumeBGM then uses a factor of
	/// 1.
	/// </summary>
	private float				m_FadeTime = 0.0f;
	private float				m_FadeRemain = 0.0f;

	private float				m_MasterVolumeBGM = 1.0f;
	private float				m_MasterVolumeSE = 1.0f;
	private float				m_MasterVolumeVOICE = 1.0f;

	private List<Channel>		m_SE = new List<Channel>();
	private List<Channel>		m_VOICE = new List<Channel>();
	/// <summary>
	/// Last id handed out. It is pre-incremented, so the first channel gets 1 and no id ever equals
	/// INVALID_CHANNEL (-1).
	/// </summary>
	private int					m_ChannelId = 0;

	/// <summary>
	/// Set only after a bundle finishes loading, and kept so the matching Clear method can unload
	/// it.
	/// </summary>
	private sysAssetLoader.RequestInfo	m_SeBundle = null;
	private sysAssetLoader.RequestInfo	m_VoiceBundle = null;

	//============================================================================================================
	/// <summary>初期化: 音源の一覧と BGM 用の AudioSource を用意する</summary>
	public override void Initialize()
	{
		base.Initialize();
		m_SourceUsed = GetComponent<sysSoundSource>();
		// Reuses a sysSoundSource already on the object. The BGM AudioSource is added only once,
		// so repeated Initialize calls do not stack sources.
		if( m_SourceUsed == null ) m_SourceUsed = gameObject.AddComponent<sysSoundSource>();
		if( m_SourceBGM == null )
		{
			m_SourceBGM = gameObject.AddComponent<AudioSource>();
			m_SourceBGM.loop = true;
		}
	}

	/// <summary>BGM の AudioSource</summary>
	public AudioSource GetSourceBGM { get { return m_SourceBGM; } }

	/// <summary>毎フレーム: フェードと SE / ボイスの終了</summary>
	protected override void Update()
	{
		base.Update();
		float dt = Time.deltaTime;

		// The fade only advances while BGM plays. For example, FadeoutBGM(2) at 60 fps lowers the
		// factor by about 1/120 per frame and calls StopBGM after about 120 frames.
		if( m_FadeTime > 0.0f && m_BGMPlaying )
		{
			m_FadeRemain -= dt;
			if( m_FadeRemain <= 0.0f ) StopBGM();
			else ApplyVolumeBGM();
		}
		UpdateChannels( m_SE, dt );
		UpdateChannels( m_VOICE, dt );
	}

	private static void UpdateChannels( List<Channel> list, float dt )
	{
		// Walks backwards so RemoveAt does not shift entries that have not been visited yet.
		for( int i = list.Count - 1; i >= 0; i -- )
		{
			Channel ch = list[i];
			if( ch.pause || ch.loop ) continue;
			ch.remain -= dt;
			if( ch.remain <= 0.0f ) list.RemoveAt( i );
		}
	}

	//------------------------------------------------------------------------------------------------------------
	// 音量
	public float GetMasterVolumeBGM() { return m_MasterVolumeBGM; }
	/// <summary>
	/// Only BGM is reapplied at once. The SE and voice masters are multiplied in when a channel's
	/// volume is set, so they affect only channels started or re-volumed afterwards.
	/// </summary>
	public void SetMasterVolumeBGM( float volume ) { m_MasterVolumeBGM = Mathf.Clamp01( volume ); ApplyVolumeBGM(); }
	public void SetMasterVolumeSE( float volume ) { m_MasterVolumeSE = Mathf.Clamp01( volume ); }
	public void SetMasterVolumeVOICE( float volume ) { m_MasterVolumeVOICE = Mathf.Clamp01( volume ); }

	private void ApplyVolumeBGM()
	{
		if( m_SourceBGM == null ) return;
		// Example: track volume 0.8, master 0.5 and a 1 s fade with 0.25 s left give 0.8 × 0.5 ×
		// 0.25 = 0.1.
		float fade = (m_FadeTime > 0.0f) ? Mathf.Clamp01( m_FadeRemain / m_FadeTime ) : 1.0f;
		m_SourceBGM.volume = m_BGMVolume * m_MasterVolumeBGM * fade;
	}

	//------------------------------------------------------------------------------------------------------------
	// BGM

	/// <summary>BGM の音源を探す</summary>
	public sysSoundSource.SourceInfo SearchBGM( string name )
	{
		return (m_SourceUsed != null) ? m_SourceUsed.SearchBGM( name ) : null;
	}

	/// <summary>BGM 再生。同じ BGM が鳴っていれば続ける</summary>
	public void PlayBGM( string name )
	{
		// A request for the track already playing is ignored unless a fade-out is running. In that
		// case the track is stopped and started again from the beginning at full level.
		if( IsPlayBGM( name ) && m_FadeTime <= 0.0f ) return;
		sysSoundSource.SourceInfo info = SearchBGM( name );
		// An unknown name still starts BGM with a null clip and volume 1, and IsPlayBGM then
		// reports that name as playing.
		StartBGM( name, (info != null) ? info.clip : null, (info != null) ? info.volume : 1.0f );
	}

	/// <summary>クリップを指定して BGM 再生</summary>
	public void PlayBGM( AudioClip clip, float volume )
	{
		StartBGM( (clip != null) ? clip.name : string.Empty, clip, volume );
	}

	/// <summary>フェードアウト中ならやめて BGM 再生</summary>
	public void PlayBGMCancelFade( string name )
	{
		// Unlike PlayBGM, this cancels a running fade without restarting the clip, and the volume
		// returns to full at once.
		if( IsPlayBGM( name ) )
		{
			m_FadeTime = 0.0f;
			ApplyVolumeBGM();
			return;
		}
		PlayBGM( name );
	}

	private void StartBGM( string name, AudioClip clip, float volume )
	{
		m_BGMName = (name != null) ? name : string.Empty;
		m_BGMVolume = volume;
		m_BGMPlaying = true;
		m_FadeTime = 0.0f;
		if( m_SourceBGM != null )
		{
			m_SourceBGM.Stop();
			m_SourceBGM.clip = clip;
			ApplyVolumeBGM();
			m_SourceBGM.Play();
		}
	}

	/// <summary>指定の BGM が鳴っているか</summary>
	public bool IsPlayBGM( string name )
	{
		return m_BGMPlaying && m_BGMName == name;
	}

	/// <summary>BGM 停止</summary>
	public void StopBGM()
	{
		m_BGMPlaying = false;
		m_BGMName = string.Empty;
		m_FadeTime = 0.0f;
		if( m_SourceBGM != null ) m_SourceBGM.Stop();
	}

	/// <summary>BGM を time 秒でフェードアウトして止める</summary>
	public void FadeoutBGM( float time )
	{
		if( !m_BGMPlaying ) return;
		// A zero or negative time stops at once. Calling this again during a fade restarts it from
		// the full length, so the level jumps back up.
		if( time <= 0.0f ) { StopBGM(); return; }
		m_FadeTime = time;
		m_FadeRemain = time;
	}

	//------------------------------------------------------------------------------------------------------------
	// SE

	public int PlaySE( string name ) { return PlaySE( name, 1.0f, 1.0f, false ); }
	public int PlaySE( string name, bool loop ) { return PlaySE( name, 1.0f, 1.0f, loop ); }
	public int PlaySE( string name, float volume ) { return PlaySE( name, volume, 1.0f, false ); }
	public int PlaySE( string name, float volume, bool loop ) { return PlaySE( name, volume, 1.0f, loop ); }
	public int PlaySE( string name, float volume, float pitch ) { return PlaySE( name, volume, pitch, false ); }

	private int PlaySE( string name, float volume, float pitch, bool loop )
	{
		// An empty name gives INVALID_CHANNEL. An unknown name still gets a channel with a null
		// clip and zero length, which the next Update removes unless it loops.
		if( string.IsNullOrEmpty( name ) ) return INVALID_CHANNEL;
		sysSoundSource.SourceInfo info = (m_SourceUsed != null) ? m_SourceUsed.SearchSE( name ) : null;
		AudioClip clip = (info != null) ? info.clip : null;
		// A higher pitch shortens the time: a 2 s clip at pitch 2 lasts 1 s. Pitch is floored at
		// 0.01 so the length never divides by zero or turns negative.
		float length = (clip != null) ? clip.length / Mathf.Max( pitch, 0.01f ) : 0.0f;
		// The channel loops if either the caller asks for it or the source entry is marked as
		// looping.
		return AddChannel( m_SE, name, clip, volume * m_MasterVolumeSE, length, loop || (info != null && info.loop) );
	}

	private int AddChannel( List<Channel> list, string name, AudioClip clip, float volume, float length, bool loop )
	{
		Channel ch = new Channel();
		ch.id = ++m_ChannelId;
		ch.name = name;
		ch.clip = clip;
		ch.volume = volume;
		ch.remain = length;
		ch.loop = loop;
		list.Add( ch );
		return ch.id;
	}

	private Channel FindChannel( List<Channel> list, int id, string name )
	{
		for( int i = 0; i < list.Count; i ++ )
		{
			// The id must match, and the name too when one is given; a null name matches by id
			// alone.
			if( list[i].id == id && (name == null || list[i].name == name) ) return list[i];
		}
		return null;
	}

	/// <summary>名前の SE が鳴っているか</summary>
	public bool IsPlaySE( string name )
	{
		for( int i = 0; i < m_SE.Count; i ++ )
		{
			if( m_SE[i].name == name && !m_SE[i].pause ) return true;
		}
		return false;
	}

	/// <summary>チャンネルの SE が鳴っているか</summary>
	public bool IsPlayingSE( int channel, string name )
	{
		Channel ch = FindChannel( m_SE, channel, name );
		return ch != null && !ch.pause;
	}

	/// <summary>チャンネルの SE が一時停止中か</summary>
	public bool IsPauseSE( int channel, string name )
	{
		Channel ch = FindChannel( m_SE, channel, name );
		return ch != null && ch.pause;
	}

	public void PauseSE( int channel, string name )
	{
		Channel ch = FindChannel( m_SE, channel, name );
		if( ch != null ) ch.pause = true;
	}

	public void ResumeSE( int channel, string name )
	{
		Channel ch = FindChannel( m_SE, channel, name );
		if( ch != null ) ch.pause = false;
	}

	public void SetVolumeSE( int channel, string name, float volume )
	{
		Channel ch = FindChannel( m_SE, channel, name );
		// The master SE volume at this moment is multiplied in, as when the channel started.
		if( ch != null ) ch.volume = volume * m_MasterVolumeSE;
	}

	public void StopChannelSE( int channel )
	{
		StopChannelSE( channel, null );
	}

	public void StopChannelSE( int channel, string name )
	{
		Channel ch = FindChannel( m_SE, channel, name );
		if( ch != null ) m_SE.Remove( ch );
	}

	/// <summary>名前の SE を全て止める</summary>
	public void StopSE( string name )
	{
		m_SE.RemoveAll( ch => ch.name == name );
	}

	public void StopAllSE()
	{
		m_SE.Clear();
	}

	//------------------------------------------------------------------------------------------------------------
	// ボイス

	public void PlayVOICE( string name )
	{
		PlayVOICE( name, 1.0f );
	}

	public void PlayVOICE( string name, float volume )
	{
		if( string.IsNullOrEmpty( name ) ) return;
		sysSoundSource.SourceInfo info = (m_SourceUsed != null) ? m_SourceUsed.SearchVOICE( name ) : null;
		AudioClip clip = (info != null) ? info.clip : null;
		// Voices never loop and take no pitch. An unknown name still adds a zero-length channel
		// that the next Update removes.
		AddChannel( m_VOICE, name, clip, volume * m_MasterVolumeVOICE, (clip != null) ? clip.length : 0.0f, false );
	}

	public void PlayVOICE( AudioClip clip, float volume )
	{
		if( clip == null ) return;
		AddChannel( m_VOICE, clip.name, clip, volume * m_MasterVolumeVOICE, clip.length, false );
	}

	/// <summary>名前に text を含むボイスが鳴っているか</summary>
	public bool IsPlayVOICEContains( string text )
	{
		for( int i = 0; i < m_VOICE.Count; i ++ )
		{
			// Substring match, so "vo_01" finds a channel named "chr_vo_01_a".
			if( m_VOICE[i].name != null && m_VOICE[i].name.Contains( text ) ) return true;
		}
		return false;
	}

	public void StopVOICE( AudioClip clip )
	{
		if( clip == null ) return;
		// Removes every voice channel holding this clip instance, including ones started by name.
		m_VOICE.RemoveAll( ch => ch.clip == clip );
	}

	//------------------------------------------------------------------------------------------------------------
	// バンドル

	public bool IsSeBundle() { return m_SeBundle != null; }
	public bool IsVoiceBundle() { return m_VoiceBundle != null; }

	/// <summary>SE バンドルの読込 (ダウンロードされていなければ何もしない)</summary>
	public IEnumerator LoadSe()
	{
		sysAssetLoader.RequestInfo req = null;
		// LoadBundle reports the request through this callback. req stays null if the bundle was
		// not downloaded or did not complete, and the coroutine then ends without touching the
		// source.
		IEnumerator load = LoadBundle( SE_BUNDLE, (r) => { req = r; } );
		while( load.MoveNext() ) yield return load.Current;
		if( req == null ) yield break;

		AudioClip[] clips = req.LoadObjects<AudioClip>();
		// Initialize must have run first, because m_SourceUsed is used here without a null check.
		for( int i = 0; clips != null && i < clips.Length; i ++ ) m_SourceUsed.AddSE( clips[i] );
		m_SeBundle = req;
	}

	/// <summary>ボイスバンドルの読込 (ダウンロードされていなければ何もしない)</summary>
	public IEnumerator LoadVoice()
	{
		sysAssetLoader.RequestInfo req = null;
		IEnumerator load = LoadBundle( VOICE_BUNDLE, (r) => { req = r; } );
		while( load.MoveNext() ) yield return load.Current;
		if( req == null ) yield break;

		AudioClip[] clips = req.LoadObjects<AudioClip>();
		for( int i = 0; clips != null && i < clips.Length; i ++ ) m_SourceUsed.AddVOICE( clips[i] );
		m_VoiceBundle = req;
	}

	private IEnumerator LoadBundle( string name, Action<sysAssetLoader.RequestInfo> ret )
	{
		// Reading instance creates sysAsset when none exists, so the null check only catches a
		// creation that found no component.
		sysAsset asset = sysMonoSingleton<sysAsset>.instance;
		if( asset == null || asset.GetDownloader().GetDownloadCache( name ) == null )
		{
			appDebugMenu.LogWarning( "sysSoundManager > bundle not downloaded " + name );
			yield break;
		}
		sysAssetLoader.RequestInfo req = asset.GetLoader().LoadAssetBundle( true, name, null );
		while( req != null && req.isBusy ) yield return null;
		// Only a COMPLETE request with info reaches the callback; any other outcome ends without
		// calling it.
		if( req == null || req.state != sysAsset.State.COMPLETE || req.info == null ) yield break;
		ret( req );
	}

	public void ClearSeBundle()
	{
		StopAllSE();
		if( m_SourceUsed != null ) m_SourceUsed.ClearSE();
		// The channels and the source's SE entries are cleared before the bundle is unloaded, so
		// no list still holds its clips.
		if( m_SeBundle != null ) m_SeBundle.Unload( true );
		m_SeBundle = null;
	}

	public void ClearVoiceBundle()
	{
		m_VOICE.Clear();
		if( m_SourceUsed != null ) m_SourceUsed.ClearVOICE();
		if( m_VoiceBundle != null ) m_VoiceBundle.Unload( true );
		m_VoiceBundle = null;
	}
}
//============================================================================================================
//end.
