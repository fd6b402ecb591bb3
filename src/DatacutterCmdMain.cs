using System;
using Datacutter;

class DatacutterCmdMain
{
    static void Main(string[] args)
    {
        DataCutter         _DC = new DataCutter();
        int                _lmt = 4096;
        bool               _idxFlag = true;
        bool               _cutFlag = false;
        // 引数無しHelp出力
        if (args.Length == 0) _DC.help();
        else if(args.Length < 3) _DC.help();        // 転記対象なしはHelp出力
        else {
            // 4引数が入力されたら、転記数と転記形式の取得
            if (args.Length == 4) {
                // args[2] must parse as an int or Convert.ToInt32 throws and the tool stops; with
                // exactly three arguments the 4096 default stays.
                _lmt = Convert.ToInt32(args[2]);
                // Any flag other than -e or -f prints help, which ends the process.
                if (args[3] == "-e") _cutFlag = true;
                else if (args[3] == "-f") _cutFlag = false;
                else _DC.help();
            }
            FileAttributeSet _FA = new FileAttributeSet(args[0]);
            // An unknown type prints help, which ends the process.
            if (_FA.ERR)  _DC.help();
            // トレース開始
            int start = Environment.TickCount;
            // 引数が正しく転記情報に反映できたら処理実行
            int _rt = _DC._cutter(
                                    args[1]     // 転記対象ファイル名
                                    , _FA       // 転記情報
                                    , _lmt      // バッファ限界サイズ
                                    , _cutFlag  // 分割処理実行
                                    , _idxFlag  // インデックスファイル作成
                                    , null      // 出力ファイル名 (指定なし)
                                    , null      // 出力ディレクトリ (指定なし)
                                 );
            // トレース終了
            int end = Environment.TickCount;
            // 処理結果報告
            Console.WriteLine("Enable FileCut {0} /:BaseBuff {1}",_rt,_lmt);
            // TickCount difference gives elapsed milliseconds; subtraction stays correct across
            // its wraparound.
            Console.WriteLine("処理時間: {0}\u3000ミリ秒", end - start);
        }
    }
}
