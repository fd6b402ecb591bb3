/*
 * Splits a binary file into pieces wherever a fixed start-marker byte sequence occurs, and can log
 * each cut to an index file. FileAttributeSet turns a command option such as -wmv into a start
 * marker, an optional end marker and an output extension. DataCutter._cutter then streams the
 * input in fixed-size blocks and matches both markers byte by byte. Each full start marker closes
 * the current output file and opens the next numbered one, while an end marker pauses copying
 * until the next start marker. help prints usage and ends the process.
 */
using System;

using System.IO;
using System.Windows.Forms;

namespace Datacutter
{


	public class DataCutter
    {

        /// <summary>
        /// When set, the running cut count is appended to this text box after each start marker is
        /// found; null skips it.
        /// </summary>
        public TextBox DebugTB = null;

        /// <summary>
        /// Prints usage text and ends the whole process with exit code 1, so it never returns to
        /// its caller.
        /// </summary>
        public void help()
        {
            Console.WriteLine("引数が間違ってます");
            Console.WriteLine("./DatacutterCmdMain.exe -wmv MOVIE.dat 4096 -e");
            Console.WriteLine("-[拡張子] [ファイル名] [バッファサイズ] -e ---分割処理実行");
            Console.WriteLine("-[拡張子] [ファイル名] [バッファサイズ] -f ---分割実行はしない");
            Console.WriteLine("[拡張子] \n   -wmv filename \n   -png filename \n   -ogg filename");
            Console.WriteLine("[バッファサイズ] ファイル読み込みブロックバッファサイズ　デフォルトは4096byte");
            System.Environment.Exit(1);
        }





        //Cutter　Flからの呼び出しでは一時停止した場合未完成なのでFl側で値を取得し動的再生はできない
        public int _cutter(string filename, FileAttributeSet FAS, int buffer_Level , bool Exe, bool IndexFileCreate, string CreateFileBaseName, string BaseDirectory)
        {
            //名前指定がない場合

            if (CreateFileBaseName == null) CreateFileBaseName = filename + "cut";

            //ディレクトリの指定
            if (BaseDirectory != null) CreateFileBaseName = BaseDirectory + CreateFileBaseName;


            StreamWriter Writer =null;
            string WriteString;
            if (IndexFileCreate)
            {
                // The index file sits beside the input, e.g. MOVIE.dat with .wmv gives
                // MOVIE.dat_.wmv.idx, and FileMode.Create overwrites an earlier one.
                FileStream IndexFile =　new FileStream( filename+"_"+ FAS.kakutyoushi +".idx", FileMode.Create, FileAccess.Write);
                Writer = new StreamWriter(IndexFile);
                Writer.WriteLine("FileNo,BlockNo,KITEN,Filesize");
            }

            // The match counters are declared outside the block loop, so a marker split across two
            // reads is still recognised.
            int Att_Hd_Count = 0;
            int FileCount = 0;



            //baseになるファイル
            FileStream fs = new FileStream

                (filename, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);

            // buffer_Level must be positive: with zero, Read returns nothing and i never advances.
            byte[] Buffer = new byte[buffer_Level];

            //ヘッダを消去している
            bool Att_Hd;

            // Cleared when the end marker is seen and set again at the next start marker; while it
            // is false, bytes are scanned but not copied.
            bool write_Flag = true;
            int n;

            //ブロックサイズで読み込み。

            //カウント用
            int BlockCount = 1;

            //サイズ判定用に、以前のヘッダを一時保存
            int CutPoint;
            int PrevCutPoint = 0;

            //出力ファイル名の番号
            int CreateFileCount = 1;

            //endheaderチェック用
            int Eh_Count = 0;


            string CreateFilename = null;

            FileStream CreateFile = null;
            BinaryWriter Create = null;

            if (Exe)
            {
            // Output names are plain concatenations, e.g. base MOVIE.datcut, count 1 and .wmv give
            // MOVIE.datcut1.wmv; BaseDirectory was prefixed the same way, so it needs its own
            // trailing separator.
            CreateFilename = string.Format("{0}{1}{2}", CreateFileBaseName, CreateFileCount, FAS.kakutyoushi );
             CreateFile = new FileStream(CreateFilename, FileMode.Create, FileAccess.Write);
             Create = new BinaryWriter(CreateFile);
            
            }

            // i moves by a full block each pass, so offsets in CutPoint assume every Read filled the
            // buffer.
            for (int i = 0; i < fs.Length; i += buffer_Level)
            {

                int readCount = br.Read(Buffer, 0, buffer_Level);
                // BlockCount starts at 1 and is raised before use, so the first block is logged as
                // 2.
                BlockCount++;

                //バッファサイズ分チェックする
                for (n = 0; n < readCount; )
                {

                    Att_Hd=false;

                    // Consumes bytes until a full start marker ends or the block runs out; n is
                    // advanced in here, and the enclosing for loop only re-enters when a marker
                    // stopped this loop early.
                    while(!Att_Hd){

                        //ファイルに書き出し
                        if (Exe)
                        {
                            // Each byte is written before marker matching, so the bytes of a start
                            // marker are also copied into the file that is about to be closed.
                            if (write_Flag) Create.Write(Buffer[n]);
                        }

                        if (Buffer[n] == FAS.AttHeader[Att_Hd_Count])
                        {
                            Att_Hd_Count++;
                            //もし完全に一致するヘッダなら真
                            if (Att_Hd_Count == FAS.AttHeader.Length)
                            {

                                Att_Hd = true;
                                Att_Hd_Count = 0;
                            
                            }
                        }
                        else
                        {
                            Att_Hd_Count = 0;
                        }

                        //EndHeaderにこれと同じものがあるかどうか調べる
                        //指定がない場合でない場合
                        if ((FAS.EndHeader!=null)&&(Buffer[n] == FAS.EndHeader[Eh_Count]))
                        {
                            //指定とカウントが一緒なら
                            Eh_Count++;

                            // A full end marker stops copying only after its last byte has already
                            // been written.
                            if (Eh_Count == FAS.EndHeader.Length)
                            {
                                write_Flag = false;
                                Eh_Count = 0;
                                
                            }
                        }
                        else
                        {
                            Eh_Count = 0;
                        }   

                    n++;

                    //終了条件
                    if (n >= readCount) {break;};

                    }

                    //ファイルを区切る場所！
                    if (Att_Hd == true)
                    {
                        // Counted whether or not Exe is set, so a run with -f still returns the
                        // number of markers found.
                        FileCount++;


                        //切れ目をチェック
                        CutPoint = i + n - FAS.AttHeader.Length + 1;

                        //切れ目が保存されているここではひとつ前の切れ目
                        int FileSize = CutPoint - PrevCutPoint;
                        // FileSize is the distance between this cut and the previous one, the
                        // first measured from offset 0; e.g. cuts at 100 and 350 log sizes 100 and
                        // 250.
                        PrevCutPoint = CutPoint;

                        if (IndexFileCreate)
                        {
                            WriteString = string.Format("{0},{1},{2},{3}\n", FileCount, BlockCount, CutPoint, FileSize);
                            Writer.Write(WriteString);
                        }

                        if(DebugTB != null)
                        {
                            WriteString = string.Format("{0}\r\n", FileCount);
                            DebugTB.AppendText(WriteString);
                        }

                        if (Exe)
                        {

                            // The old file is flushed and closed before the next is opened; the
                            // new one starts with the full start marker written out again, because
                            // those bytes went into the previous file.
                            Create.Flush();
                            Create.Close();
                            CreateFile.Close();



                             //ファイル名を変更
                            CreateFileCount++;
                            Console.WriteLine(CreateFileCount);
                            CreateFilename = string.Format("{0}{1}{2}", CreateFileBaseName, CreateFileCount, FAS.kakutyoushi);

                            //同じところから再度生成
                            CreateFile = new FileStream(CreateFilename, FileMode.Create, FileAccess.Write);
                            Create = new BinaryWriter(CreateFile);

                            //ヘッダー生成
                            Create.Write(FAS.AttHeader);


                            write_Flag = true;

                        }

                    }

                }


            }
            // The last open output file is closed here; if no marker was found, it holds the whole
            // input, or all of it up to an end marker.
            if (Exe)
            {
                Create.Flush();
                Create.Close();
            }

            br.Close();
            fs.Close();

            if (IndexFileCreate)
            {
                Writer.Flush();
                Writer.Close();
            }

            // Returns the number of start markers found, not the number of files written; with Exe
            // the files number one more.
            return FileCount;
        }




    }

   /// <summary>
   /// Holds the marker bytes and extension chosen by a command option; _cutter reads AttHeader,
   /// EndHeader and kakutyoushi from it.
   /// </summary>
   public　class FileAttributeSet
    {
        public string kakutyoushi;

        public byte[] AttHeader;
        public byte[] EndHeader = null;

        //Endheadernullは不要

        public bool ERR = false;

        /// <summary>
        /// Unknown options set ERR and leave AttHeader null, so callers must check ERR before
        /// passing the set to _cutter, which indexes AttHeader. -ogg sets no EndHeader, so its
        /// output is never paused.
        /// </summary>
        public FileAttributeSet(string cmdline)
        {

           if (cmdline == "-wmv") {
                AttHeader = new byte[] { 0x30, 0x26, 0xB2, 0x75, 0x8E, 0x66, 0xCF, 0x11, 0xA6, 0xD9, 0x00, 0xAA, 0x00, 0x62, 0xCE, 0x6C };
                EndHeader = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
                kakutyoushi = ".wmv";
            }
            else if (cmdline == "-png")
            {
                AttHeader = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
                EndHeader = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x49, 0x45, 0x4E, 0x44, 0xAE, 0x42, 0x60, 0x82 };


                kakutyoushi = ".png";
            }
            else if (cmdline == "-ogg")
            {

                AttHeader = new byte[] { 0x4F, 0x67, 0x67, 0x53, 0x00, 0x02, 0x00 };
               

                kakutyoushi = ".ogg";
            }
            else {
                ERR = true;

                Console.WriteLine("cmdERR");

            }




        }


    }
}
