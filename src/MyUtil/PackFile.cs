/*
 * Packs several files into one. Push records each file's name and current length in order. Pack
 * then writes a Shift_JIS text header with one "name,offset,size" line per file, followed by a
 * single '?' marker, and then every file's bytes back to back in the same order. Offsets are
 * absolute positions in the packed file and are worked out before anything is written, so every
 * Push must come before Pack, and the files must keep their sizes in between.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace MyUtil
{
  /// <summary>
  /// ファイルを1つのファイルにパックします。
  /// </summary>
  internal class PackFile
  {
    private ArrayList fileList = new ArrayList();

    /// <summary>
    /// <c>Pack()</c>の前に呼び出してください。<br>
    /// パックしたいファイルを順番に配列に登録していきます。
    /// </summary>
    /// <param name="filename">パックするファイル名</param>
    public void Push(string filename)
    {
      FileProperty prop        = new FileProperty();
      FileInfo     info        = new FileInfo(filename);

      prop.Filename            = filename;
      prop.FileSize            = info.Length;

      fileList.Add(prop);
    }

    /// <summary>
    /// パックを実行します。
    /// </summary>
    /// <param name="filename">保存先のファイル名</param>
    public void Pack(string filename)
    {
      int  addressSize   = 0;
      int  fileSizeSize  = 0;
      int  headerSize    = 0;

      long headerAddress = 0;

      System.Text.Encoding sjisEnc =
                System.Text.Encoding.GetEncoding("Shift_JIS");

      FileStream fileReader;

      // 先にすべてファイル名とサイズを合わせた分のサイズを割り出す。
      foreach(FileProperty prop in fileList)
      {
        // The name is counted in Shift_JIS bytes because the header is written in that encoding,
        // and the size is counted as decimal digits.
        addressSize  += sjisEnc.GetByteCount(prop.Filename);
        fileSizeSize += prop.FileSize.ToString().Length;
      }

      // ファイル名＋アドレス
      headerSize = fileList.Count * ( 3 + 10 + 1 ) + 1;

      // For one 120-byte file "a.txt" this gives 5 + 3 + 15 = 23. The line "a.txt,0000000023,120"
      // plus CRLF is 22 bytes, and the '?' makes 23, so the data starts exactly at offset 23.
      headerAddress = addressSize + fileSizeSize + headerSize;

      StreamWriter fileWriter = new StreamWriter(filename, false, sjisEnc);
      // The header size above counts two bytes for each line's end.
      fileWriter.NewLine = "\r\n";

      string output;

      foreach(FileProperty prop in fileList)
      {
        output = prop.Filename + ","
               + headerAddress.ToString().PadLeft(10,'0') + ","
               + prop.FileSize.ToString();

        fileWriter.WriteLine(output);

        headerAddress += prop.FileSize;
      }

      fileWriter.Write('?');
      // The header is flushed before raw bytes go to BaseStream; otherwise buffered header text
      // would land after the copied data.
      fileWriter.Flush();

      // The contents are copied byte for byte, so they keep the sizes in the header.
      foreach(FileProperty prop in fileList)
      {
        fileReader = new FileStream(prop.Filename, FileMode.Open, FileAccess.Read);

        fileReader.CopyTo(fileWriter.BaseStream);

        fileReader.Close();
      }

      fileWriter.Close();
    }

    /// <summary>
    /// デバッグ用のメソッドです。<br>
    /// プッシュしたファイル名とファイルサイズをコンソールに出力します。
    /// </summary>
    public void PrintFileList()
    {
      foreach(FileProperty prop in fileList)
      {
        Console.WriteLine("{0} {1}", prop.Filename, prop.FileSize);
      }
    }
  }
}
