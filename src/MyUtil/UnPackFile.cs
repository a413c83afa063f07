/*
 * Reads a file produced by PackFile and returns single entries from it. UnPack parses the header
 * lines into name, offset and size records and remembers the pack's path. GetStream later reopens
 * the pack, reads one entry's bytes at its recorded offset and returns them as a Shift_JIS reader
 * over memory. UnPack must run first; until then GetStream returns null for every name.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace MyUtil
{
  /// <summary>
  /// パックされたファイルを展開する際に使います。
  /// </summary>
  internal class UnPackFile
  {
    ArrayList fileList    = new ArrayList();

    Encoding  sjisEnc     = Encoding.GetEncoding("Shift_JIS");

    /// <summary>
    /// パックされたファイルを展開します。
    /// </summary>
    /// <param name="filename">展開するファイル名</param>
    public void UnPack(string filename)
    {
      StreamReader fileReader = new StreamReader(filename, sjisEnc);

      string str;

      string[] list = new string[3];

      while(true)
      {
        str = fileReader.ReadLine();

        // Only the first character is checked, because file data follows the '?' directly on the
        // same line.
        if(str[0] == '?')
        {
          // ファイルポインタがヘッダ部と実データの中間にあります。
          break;
        }

        list = str.Split(',');

        FileProperty prop  = new FileProperty();
        prop.Filename      = list[0];
        // This is an absolute byte offset from the start of the pack, written zero-padded to 10
        // digits by Pack.
        prop.HeaderAddress = long.Parse(list[1]);
        prop.FileSize      = long.Parse(list[2]);

        fileList.Add(prop);
      }

      packFilename = filename;

      fileReader.Close();

    }

    string packFilename;

    /// <summary>
    /// 指定したファイル名のファイルストリームを取得します。
    /// </summary>
    /// <param name="filename">取得したいファイル名</param>
    /// <returns>指定したファイルストリーム</returns>
    public StreamReader GetStream(string filename)
    {
      FileProperty prop = null;
      
      // 指定したファイル名のプロパティを走査。
      foreach(FileProperty tempProp in fileList)
      {
        // This is an exact, case-sensitive match against the name as it was pushed, including any
        // path, and the first match wins.
        if(tempProp.Filename.Equals(filename))
        {
          prop = tempProp;
          break;
        }
      }

      // 見つからなかったら。。。
      if(prop == null)
      {
        return null;
      }

      MemoryStream    memStream = new MemoryStream();

      FileStream      fileReader = new FileStream(packFilename
                                                  , FileMode.Open, FileAccess.Read);

      fileReader.Seek(prop.HeaderAddress, SeekOrigin.Begin);

      byte[] buf = new byte[prop.FileSize];

      fileReader.Read(buf, 0, (int)prop.FileSize);

      fileReader.Close();

      memStream.Write(buf, 0, buf.Length);

      // Rewinding makes the reader start at the entry's first byte.
      memStream.Seek(0, SeekOrigin.Begin);

      // The bytes, kept as they were in the packed file, are decoded as Shift_JIS text.
      StreamReader openFile = new StreamReader(memStream, sjisEnc);

      return openFile;
    }

    /// <summary>
    /// デバッグ用のメソッドです。<br>
    /// プッシュしたファイル名とアドレスとファイルサイズを表示します。
    /// </summary>
    public void PrintFileList()
    {
      foreach(FileProperty prop in fileList)
      {
        Console.WriteLine("{0} {1} {2}",
                          prop.Filename,
                          prop.HeaderAddress,
                          prop.FileSize);
      }
    }
  }
}
