using System.Runtime.InteropServices;

namespace TelroRel {
	// C++のvox.dll用メソッド（作りました）
	public class Vox {
		
		/// <summary>
		/// Oggの読み込み
		/// </summary>
		/// <param name="pFileName">パス</param>
		/// <returns>成功ならサウンドID</returns>
        [DllImport("vox.dll", EntryPoint="VoxLoad", CallingConvention=CallingConvention.StdCall)]
        public static extern int Load(string pFileName);

		/// <summary>
		/// サウンドの再生
		/// </summary>
		/// <param name="id">サウンドID</param>
		/// <returns>成功時true</returns>
        [DllImport("vox.dll", EntryPoint="VoxPlay", CallingConvention=CallingConvention.StdCall)]
        public static extern bool Play(int id);

		/// <summary>
		/// サウンドの一時停止
		/// </summary>
		/// <param name="id">サウンドID</param>
		/// <returns>成功時true</returns>
        [DllImport("vox.dll", EntryPoint="VoxPause", CallingConvention=CallingConvention.StdCall)]
        public static extern bool Pause(int id);
        
		/// <summary>
		/// オブジェクトの解放
		/// </summary>
		/// <param name="id">サウンドID</param>
		/// <returns>成功時true</returns>
        [DllImport("vox.dll", EntryPoint="VoxRelease", CallingConvention=CallingConvention.StdCall)]
        public static extern bool Release(int id);
        
		/// <summary>
		/// ループ回数の設定
		/// </summary>
		/// <param name="id">サウンドID</param>
		/// <param name="Count">ループ回数(0は無限ループ）</param>
		/// <returns>成功時true</returns>
        [DllImport("vox.dll", EntryPoint="VoxSetLoop", CallingConvention=CallingConvention.StdCall)]
        public static extern bool SetLoop(int id, int Count);
        
		/// <summary>
		/// デバイスの確認
		/// </summary>
		/// <param name="id">サウンドID</param>
		/// <returns>成功時true</returns>
        [DllImport("vox.dll", EntryPoint="VoxCheckDevice", CallingConvention=CallingConvention.StdCall)]
        public static extern bool CheckDevice(int id);

		/// <summary>
		/// ボリューム設定
		/// </summary>
		/// <param name="id">サウンドID</param>
		/// <param name="Volume">ボリューム(-10000～0。-10000は無音。</param>
		/// <returns>成功時true</returns>
        [DllImport("vox.dll", EntryPoint="VoxSetVolume", CallingConvention=CallingConvention.StdCall)]
        public static extern bool SetVolume(int id, int Volume);
        
		/// <summary>
		/// 現在のボリューム値の取得
		/// </summary>
		/// <param name="id">サウンドID</param>
		/// <returns>成功時は現在のボリューム値(-10000～0</returns>
        [DllImport("vox.dll", EntryPoint="VoxGetVolume", CallingConvention=CallingConvention.StdCall)]
        public static extern int GetVolume(int id);
        
		/// <summary>
		/// フェードのセット
		/// </summary>
		/// <param name="id">サウンドID</param>
		/// <param name="startVolume">フェード開始ボリューム(-10000～0)</param>
		/// <param name="EndVolume">フェード終了ボリューム(-10000～0)</param>
		/// <param name="FadeTime">フェード時間(ms)（30～1000）</param>
		/// <returns>成功時true</returns>
        [DllImport("vox.dll", EntryPoint="VoxFade", CallingConvention=CallingConvention.StdCall)]
        public static extern bool Fade(int id, float startVolume, float EndVolume, int FadeTime);
        
		/// <summary>
		/// オブジェクト配列からオブジェクト削除
		/// </summary>
		/// <param name="id">サウンドID</param>
		/// <returns>成功(TRUE) vice versa</returns>
        [DllImport("vox.dll", EntryPoint="VoxDelete", CallingConvention=CallingConvention.StdCall)]
        public static extern bool Delete(int id);
        
		/// <summary>
		/// 全体の再生時間獲得
		/// </summary>
		/// <param name="id">サウンドID</param>
		/// <returns>全体の再生時間(ms)</returns>
        [DllImport("vox.dll", EntryPoint="VoxGetTotalTime", CallingConvention=CallingConvention.StdCall)]
        public static extern int GetTotalTime(int id);
        
		/// <summary>
		/// 現在の再生時間獲得
		/// </summary>
		/// <param name="id">サウンドID</param>
		/// <returns>現在の再生時間(ms)</returns>
        [DllImport("vox.dll", EntryPoint="VoxGetCurrentTime", CallingConvention=CallingConvention.StdCall)]
        public static extern int GetCurrentTime(int id);
        
		/// <summary>
		/// 指定部からの再生
		/// </summary>
		/// <param name="id">サウンドID</param>
		/// <param name="Time">再生時間(ms)</param>
		/// <returns>成功(TRUE) 失敗(FALSE)</returns>
        [DllImport("vox.dll", EntryPoint="VoxSeek", CallingConvention=CallingConvention.StdCall)]
        public static extern bool Seek(int id, int Time);

		
	}
}
