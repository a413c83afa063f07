/*
 * Wraps a Direct3D texture loaded from an image file, with an optional array of rectangles for
 * marking sub-regions. Every instance loads through one static device, so that device must be set
 * before any load. A load reads the file once as a Bitmap to get its size, then creates the
 * texture at exactly that size.
 */
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;


namespace MyUtil{
	// テクスチャクラス
	internal class DGTexture{
		private Texture  texture;
		private	static Device device;
		private Rectangle[] area;
		private	int width;   // 読み込んだテクスチャの幅
		private	int height;  // 読み込んだテクスチャの高さ

		// デバイスセット（変数が共有のため必ず最初に呼ぶこと）
		public  static Device Direct3DDevice{
			set{ device=value; }
		}
		public Texture Texture{
			get{ return this.texture; }
		}
		public Rectangle[] Area{
			get{ return this.area; }
		}
		public int Width{
			get{ return this.width; }
		}
		public int Height{
			get{ return this.height; }
		}

		public DGTexture(string filename){
			LoadTexture(filename);
		}
		public DGTexture(string filename, Color colorKey){
			LoadTexture(filename, colorKey);
		}
		public DGTexture(string filename ,int areaNum){
			LoadTexture(filename);
			InitArea(areaNum);
		}
		public DGTexture(string filename, Color colorKey, int areaNum){
			LoadTexture(filename, colorKey);
			InitArea(areaNum);
		}
		public DGTexture(){
		}

		~DGTexture(){
			Dispose();
		}

		public bool LoadTexture(string filename){
			return innerLoadTexture(filename, 0);
		}
		public bool LoadTexture(string filename, Color colorKey){
			return innerLoadTexture(filename, colorKey.ToArgb());
		}
		private bool innerLoadTexture(string filename, int colorKey){
			// 画像をビットマップで読み込んで大きさを取得する
			try{
				using(Bitmap img = new Bitmap(filename)){		// リソース破棄
					this.width = img.Width;
					this.height = img.Height;
				}
				// テクスチャをロード
				Texture oldTexture = texture;
				texture = TextureLoader.FromFile(
						device, filename,			// デバイスとファイル名
						this.width,			// テクスチャの幅
						this.height,			// テクスチャの高さ
						0,				// ミップマップレベルの指定(0なら全部)
						0,			// サーフェスの使い方
						Format.A8R8G8B8,			// テクセルフォーマット
						Pool.Managed,				// テクスチャの保存先
						Filter.None,	// 画像縮小時のフィルタ
						Filter.None,	// 画像拡大時のフィルタ
						colorKey);			// 透過する色(0で透過なし)
				// 前に読み込んだテクスチャを破棄
				if(oldTexture != null){
					oldTexture.Dispose();
				}

			}catch{
				// Any exception from the Bitmap read or the texture load ends here as false.
				return false;
			}
			return true;
		}
		public void InitArea(int areaNum){
			// エリアの初期化
			if(areaNum > 0){
				this.area = new Rectangle[areaNum];
			}
		}
		public bool SetArea(int areaNo, int x, int y, int width, int height){
			if(area == null || areaNo < 0 || areaNo >= area.Length){
				return false;
			}
			// Rectangle is a struct, so indexing the array edits the stored element in place.
			area[areaNo].X = x;
			area[areaNo].Y = y;
			area[areaNo].Width = width;
			area[areaNo].Height = height;

			return true;
		}
		
		public void Dispose(){
			if(texture != null){
				texture.Dispose();
			}
			// This stops the finalizer from calling Dispose again after an explicit call.
			System.GC.SuppressFinalize(this);
		}
	}
}
