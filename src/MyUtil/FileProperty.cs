namespace MyUtil
{
  /// <summary>
  /// ファイルのプロパティ情報を持つクラスです。
  /// </summary>
  internal class FileProperty
  {
    /// <summary>
    /// Holds one archive entry. HeaderAddress is the content's offset from the start of the
    /// archive; Push leaves it at 0, and only UnPack fills it in.
    /// </summary>
    private string filename;
    private long   headerAddress;
    private long   fileSize;

    /// <summary> ファイル名 </summary>
    public string Filename
    {
      set { filename = value; }
      get { return filename; }
    }
    /// <summary> ヘッダアドレス </summary>
    public long HeaderAddress
    {
      set { headerAddress = value; }
      get { return headerAddress; }
    }
    /// <summary> ファイルサイズ </summary>
    public long FileSize
    {
      set { fileSize = value; }
      get { return fileSize; }
    }
  }
}
