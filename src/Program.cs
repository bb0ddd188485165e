/*
 * Converts one sheet of an Excel workbook into game data, using lookup tables built first from
 * text files under a project root. Four init methods parse a message definition file and three
 * header files into static hashtables that map names to short values. The Get methods read those
 * tables, so every init must run before any cell is converted. Main opens the workbook through
 * Excel interop, finds the marker rows in column 1, picks the data columns from the #start row,
 * and reads each data row between #comment and #end. Mode kisekae writes the looked-up values as
 * raw 16-bit integers, while manekin and set write C++ source text built from the cells.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Excel = Microsoft.Office.Interop.Excel;

namespace xlser
{
    class Program
    {
        // メッセージ用ハッシュテーブル.
        static System.Collections.Hashtable message = new System.Collections.Hashtable();
        // メッセージ用ハッシュテーブル.
        static System.Collections.Hashtable table = new System.Collections.Hashtable();
        // 服・帽子・靴・アクセサリ用ハッシュテーブル.
        static System.Collections.Hashtable ids = new System.Collections.Hashtable();
        // 場所用ハッシュテーブル.
        static System.Collections.Hashtable place = new System.Collections.Hashtable();
        // ゲームプロジェクトのルート. 環境変数 XY_PROJECT で指す.
        static string root = Environment.GetEnvironmentVariable("XY_PROJECT") ?? @"C:\home\xy_project";

        /// <summary> 多言語定義ファイルから、日本語のメッセージテーブルをつくる. </summary>
        static void tmpMsgForXlsInit()
        {
            // Reads the file as Shift_JIS, which works only after Main has registered the code
            // pages provider.
            System.IO.StreamReader sr = new System.IO.StreamReader(root + "/resource/message/msproj/src/apparel_name.mstxt", System.Text.Encoding.GetEncoding("Shift_JIS"));

            // A small state machine moves from label to kanji to text and back to label. Each
            // label is paired with the text line that follows its JPN_KANJI language line.
            string status = "label";

            string line = "";
            string labelText = "";
            string label = "";

            char[] words = new char[] {'<','>'};
            
            // 行末まで1行ずつ読み込む
            while ((line = sr.ReadLine()) != null)
            {
                switch(status)
                {
                    case "label":
                        if(line.LastIndexOf("Label=\"") >= 0)
                        {
                            // The label is the piece between the first pair of double quotes, so
                            // Label="ABC" gives ABC.
                            label = line.Trim().Split(new char[] {'\"'})[1];
                            status = "kanji";
                        }
                        break;
                    case "kanji":
                        if(line.LastIndexOf("Language=\"JPN_KANJI\"") >= 0)
                        {
                            status = "text";
                        }
                        break;
                    case "text":
                        // LastIndexOf with an empty string is never negative, so the line right
                        // after the language line is always taken as the text.
                        if(line.LastIndexOf("") >= 0)
                        {
                            // Splitting on both angle brackets puts the inner text at index 2. For
                            // example, <Text>abc</Text> splits into "", Text, abc, /Text, "" and
                            // yields abc.
                            labelText = line.Trim().Split(words)[2];

                            // The key is the text, so a text seen twice keeps the later label.
                            message[labelText] = label;
                            status = "label";
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary> プリプロセッサ定義ファイルから場所の値を保存する.</summary>
        static void tmpPlaceInit()
        {
            System.IO.StreamReader sr = new System.IO.StreamReader(root + "/prog/include/system/dress_up/resource_define/DressUpTr0001_00ResourceDefinePlace.h", System.Text.Encoding.GetEncoding("Shift_JIS"));

            List<string> buffer = new List<string>();

            string line = "";
            while ((line = sr.ReadLine()) != null)
            {
                buffer.Add(line);
            }

            // Entries start on the third line and run until a line whose first token is };. A file
            // without such a line makes the indexer run past the end and throw.
            int i_buffer = 2;
            for (;;)
            {
                // Splitting on single spaces keeps an empty token for each repeated space, so
                // token positions 5 and 8 depend on the exact spacing of each line.
                string[] tokens = buffer[i_buffer++].Split(new char[] { ' ' });

                if(tokens[0] == "};")
                {
                    break;
                }

                // Add throws on a duplicate name. short.Parse throws if the value, after trailing
                // commas are trimmed, is not an integer in short range.
                place.Add(tokens[8], short.Parse(tokens[5].TrimEnd(new char[] { ',' })));
            }
        }

        /// <summary> 場所を取得する.</summary>
        static short GetPlace(string str)
        {
            // An empty cell maps to -1. A non-empty name missing from the table unboxes null and
            // throws NullReferenceException.
            if (str == "")
            {
                return -1;
            }

            return (short)place[str];
        }

        /// <summary> プリプロセッサ定義ファイルからIDの値を保存する.</summary>
        static void tmpIDInit()
        {
            System.IO.StreamReader sr = new System.IO.StreamReader(root + "/prog/include/system/dress_up/resource_define/DressUpTr0001_00ResourceDefineId.h", System.Text.Encoding.GetEncoding("Shift_JIS"));
            
            List<string> buffer = new List<string>();

            string line = "";
            while((line = sr.ReadLine()) != null)
            {
                buffer.Add(line);
            }

            // Follows the same layout rules as tmpPlaceInit: start at the third line and stop at a
            // line beginning with };.
            int i_buffer = 2;
            for(;;)  
            {
                string[] tokens = buffer[i_buffer++].Split(new char[] {' '});

                if(tokens[0] == "};")
                {
                    break;
                }

                // Drops the first three characters of the third token, so sheet cells must hold
                // the name without those characters.
                string id = tokens[2].Substring(3);
                string val = tokens[5].TrimEnd(new char[] { ',' });

                // A duplicate ID makes Add throw.
                ids.Add(id, short.Parse(val));
            }
        }

        /// <summary> プリプロセッサ定義ファイルからIDを取得する.</summary>
        static short GetID(string str)
        {
            // An empty cell gives -1, which the kisekae loop treats as a row without an ID. An
            // unknown name throws when null is unboxed.
            if(str == "")
            {
                return -1;
            }

            return (short)ids[str];
        }


        /// <summary> メッセージテーブル定義ファイルからメッセージIDを保存する.</summary>
        static void tmpMsgInit()
        {
            System.IO.StreamReader sr = new System.IO.StreamReader(root + "/prog/include/message/msg_apparel_name.h", System.Text.Encoding.GetEncoding("Shift_JIS"));

            List<string> buffer = new List<string>();

            string line = "";
            while ((line = sr.ReadLine()) != null)
            {
                buffer.Add(line);
            }

            // Entries start on the twelfth line and are tab-separated. The first line whose first
            // field is empty, such as a blank line, ends the list.
            int i_buffer = 11;
            for (; ; )
            {
                string[] tokens = buffer[i_buffer++].Split(new char[] { '\t' });

                if (tokens[0] == "")
                {
                    break;
                }

                // The fourth field loses its first character and any trailing parentheses before
                // parsing, so (12) becomes 12.
                table.Add(tokens[1], short.Parse(tokens[3].Substring(1).TrimEnd(new char[] { ')' })));
            }
        }
        /// <summary> メッセージテーブル定義ファイルからmsg_IDを取得する</summary>
        static short GetMsg(string str, bool is_name=false)
        {
            // An empty cell maps to -1 without touching either table.
            if(str == "")
            {
                return -1;
            }
            // By default the cell text is first turned into a label through the message table;
            // with is_name true the cell must already hold the label. Either way, a missing key
            // unboxes null and throws.
            if (!is_name)
            {
                str = (string)message[str];
            }

            return (short)table[str];
        }

        // 引数 <excelファイルパス> <kisekae | manekin | set> 
        static void Main(string[] args)
        {
            // Must run before the init methods, because on .NET Core and later GetEncoding cannot
            // find Shift_JIS without this provider.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            // All four tables must be filled before any cell is converted.
            tmpPlaceInit();
            tmpIDInit();
            tmpMsgInit();
            tmpMsgForXlsInit();

            Excel.Application xlsApp = new Excel.Application();

            // Both arguments are required; a missing one throws IndexOutOfRangeException.
            string path = args[0];
            string mode = "kisekae";
            int index   = 1;
            
            mode = args[1];

            // Sheet numbers are 1-based: kisekae reads the first sheet, manekin the second and set
            // the third. Any other mode keeps the first sheet and matches no case in the output
            // switch, so nothing is written.
            switch(mode)
            {
                case "kisekae":
                    index = 1;
                    break;
                case "manekin":
                    index = 2;
                    break;
                case "set":
                    index = 3;
                    break;
            }

            Excel.Workbook wbook = xlsApp.Workbooks.Open(path);

            Excel.Worksheet wsheet = (Excel.Worksheet)wbook.Sheets[index];

            // 今は「#start」「#name」「#end」で囲まれたブロックだけを読み込むことする.
            int start = -1;
            // Each marker variable holds the row where that marker was last seen in column 1.
            int name = -1;
            int comment = -1;
            int end = -1;
            
            int r = 1;
            int c = 1;
            // Scans column 1 downward and ends only once all four markers have been found, so each
            // must be present. cell.Text is the displayed text, so a marker must appear exactly as
            // written.
            while(start == -1 || name == -1 || comment==-1 || end == -1)
            {
                Excel.Range cell = (Excel.Range)wsheet.Cells[r,c];

                string str = cell.Text.ToString();
                if(str == "#start") 
                {
                    start = r;
                }
                if (str == "#name")
                {
                    name = r;
                }
                if (str == "#comment")
                {
                    comment = r;
                }
                if (str == "#end")
                {
                    end = r;
                }
                r = r + 1;

            }

            // #endの位置
            int name_end = -1;
            // c is still 1 here, so this scan walks the #start row rightward from column 1.
            r = start;
            List<int> pos = new List<int>();
            // Each empty cell in the #start row marks a data column, up to the #end cell. For
            // example, #start, "", x, "", #end in columns 1 to 5 gives pos = [2, 4].
            while(name_end == -1)
            {
                Excel.Range cell = (Excel.Range)wsheet.Cells[r,c];

                string str = cell.Text.ToString();
                if (str == "#end")
                {
                    name_end = c;
                }else if(str == "")
                {
                    pos.Add(c);
                }

                c = c + 1;
            }

            // gamedesign用のラベル
            r = name;
            // headers and comments line up index by index with pos.
            List<string> headers = new List<string>();
            foreach(int i in pos)
            {
                Excel.Range cell = (Excel.Range)wsheet.Cells[r,i];
                string val = cell.Text.ToString();
                headers.Add(val);
            }

            // コメント
            r = comment;
            // The #comment row labels decide how each column is converted; comments[i] belongs to
            // the column pos[i].
            List<string> comments = new List<string>();
            foreach (int i in pos)
            {
                Excel.Range cell = (Excel.Range)wsheet.Cells[r, i];
                string val = cell.Text.ToString();
                comments.Add(val);
            }

            // 出力ファイル
            string out_path = "test.xbin";
            // The output path is the text in column 2 of the #end row and replaces the default. A
            // relative path resolves against the working directory.
            Excel.Range out_cell = (Excel.Range)wsheet.Cells[end, 2];

            out_path = out_cell.Text.ToString();

            switch (mode)
            {
                case "kisekae":
                    // This local list hides the static table field inside this case, but GetMsg
                    // still reads the field.
                    List<List<short>> table = new List<List<short>>();
                    // Data rows lie strictly between the #comment row and the #end row.
                    for(r = comment+1; r < end; r++)
                    {
                        List<short> line = new List<short>();
                        int i = 0;
                        foreach(int pos_i in pos)
                        {
                            Excel.Range cell = (Excel.Range)wsheet.Cells[r, pos_i];

                            string val = cell.Text.ToString();

                            short now = 0;

                            // Set when the ID cell yields -1; it abandons the rest of the row.
                            bool flag = false;

                            switch (comments[i])
                            {
                                case "ID":
                                    now = GetID(val);
                                    if (now == -1)
                                    {
                                        flag = true;
                                    }
                                    break;
                                case "名前":
                                    // Name cells hold the message label directly, so the
                                    // text-to-label step is skipped.
                                    now = GetMsg(val,true);
                                    break;
                                case "場所":
                                    now = GetPlace(val);
                                    break;
                                case "ブランド":
                                    // These columns hold display text, which GetMsg turns first
                                    // into a label and then into an ID.
                                    now = GetMsg(val);
                                    break;
                                case "色":
                                    now = GetMsg(val);
                                    break;
                                case "柄":
                                    now = GetMsg(val);
                                    break;
                                case "イメージ":
                                    now = GetMsg(val);
                                    break;
                                case "キーワード":
                                    now = GetMsg(val);
                                    break;
                                case "値段":
                                    // The price comes from the displayed text, so it must be a
                                    // plain integer in short range, such as 1200. An empty cell
                                    // gives 0.
                                    if (val == "")
                                    {
                                        now = 0;
                                    }
                                    else
                                    {
                                        now = short.Parse(val);
                                    }
                                    break;
                                default:
                                    // An unknown label still fills its slot with -1, which keeps
                                    // the columns aligned.
                                    now = -1;

                                    break;
                            }

                            if (flag)
                            {
                                // Leaves the column loop early, so the row ends up shorter than
                                // pos.
                                break;
                            }

                            line.Add(now);
                            i++;
                        }

                        // Only complete rows are kept, which drops rows whose ID was empty.
                        if(line.Count == pos.Count)
                        {
                            table.Add(line);
                        }
                    }


                    // FileMode.Create overwrites any existing file.
                    System.IO.FileStream binstream = System.IO.File.Open(out_path, System.IO.FileMode.Create);
                    // Disposing the writer also closes the file stream.
                    using (System.IO.BinaryWriter binw = new System.IO.BinaryWriter(binstream))
                    {

                        // Rows are written back to back with no header or count, and each short
                        // takes two little-endian bytes. For example, 3 rows of 5 columns make 30
                        // bytes, so a reader must know the column count.
                        for (int i = 0; i < table.Count; i++)
                        {
                            for (int j = 0; j < table[i].Count; j++)
                            {
                                binw.Write(table[i][j]);
                            }
                        }
                    }

                    break;

                case "manekin":
                case "set":
                    // The writer overwrites the output file, and AutoFlush pushes out each line as
                    // it is written.
                    System.IO.StreamWriter headbinw = new System.IO.StreamWriter(out_path);
                    headbinw.AutoFlush = true;

                    headbinw.WriteLine("#include \"DressUpData.h\"");
                    headbinw.WriteLine("");
                    headbinw.WriteLine("namespace xy_system {");
                    headbinw.WriteLine("namespace dress_up {");
                    headbinw.WriteLine("/////////////////////////////////////////////////////////////");

                    // manekin rows become elements of one array, while set rows become separate
                    // declarations.
                    if(mode == "manekin")
                    {
                        headbinw.WriteLine("static const mannequin_fashion_table[] = {");
                    }

                    for (r = comment+1; r < end; r++)
                    {
                        int i = 0;
                        // Set when マネキンID or 定義名 is empty. It ends the whole row loop, not just
                        // this row.
                        bool flag = false;
                        FashionData fashion = new FashionData();
                        string head = "";

                        string macro_head = "";
                        string macro = "";

                        string data_name = "";

                        foreach(int pos_i  in pos)
                        {
                            Excel.Range cell = (Excel.Range)wsheet.Cells[r, pos_i];

                            string val = cell.Text.ToString();

                            string label = comments[i++];

                            switch(label)
                            {
                                case "マネキンID":
                                    // A non-empty ID only lets the row go on; its value is not
                                    // stored.
                                    if (val != "") {
                                        continue;
                                    }else
                                    {
                                        flag = true;
                                    }
                                    continue;
                                case "定義名":
                                    if (val == "")
                                    {
                                        flag = true;
                                        continue;
                                    }
                                    // Only this case leaves the switch with break, so it alone
                                    // reaches the data_name assignment below.
                                    break;
                                case "性別":
                                    // Any other value leaves head, macro_head and macro empty.
                                    // Because head prefixes the later columns, the 性別 column must
                                    // come before the clothing columns in sheet order.
                                    if(val == "男")
                                    {
                                        head = "hero::";
                                        macro_head = "HeroFashion ";
                                        macro = "HERO_SAVE_FASHION_MACRO";
                                    }
                                    if(val == "女")
                                    {
                                        head = "heroine::";
                                        macro_head = "HeroineFashion ";
                                        macro = "HEROINE_SAVE_FASHION_MACRO";
                                    }
                                    continue;
                                case "帽子":
                                    if (val == "") { continue; }
                                    // Clothing cells get the gender prefix plus ID_, so 男 with
                                    // hat01 gives hero::ID_hat01.
                                    fashion.hat = head + "ID_" + val;
                                    continue;
                                case "トップス":
                                    if (val == "") { continue; }
                                    fashion.tops = head + "ID_" + val;
                                    continue;
                                case "ボトムス":
                                    if (val == "") { continue; }
                                    fashion.bottoms = head + "ID_" + val;
                                    continue;
                                case "ワンピース":
                                    if (val == "") { continue; }
                                    fashion.onepiece = head + "ID_" + val;
                                    continue;
                                case "靴下":
                                    if (val == "") { continue; }
                                    fashion.socks = head + "ID_" + val;
                                    continue;
                                case "靴":
                                    if (val == "") { continue; }
                                    fashion.shoes = head + "ID_" + val;
                                    continue;
                                case "帽子飾り":
                                    if (val == "") { continue; }
                                    fashion.point = head + "ID_" + val;
                                    continue;
                                case "バッグ":
                                    if (val == "") { continue; }
                                    fashion.bag = head + "ID_" + val;
                                    continue;
                                case "腕輪":
                                    if (val == "") { continue; }
                                    fashion.bangle = head + "ID_" + val;
                                    continue;
                                case "髪色":
                                    if (val == "") { continue; }
                                    // Hair color and skin take the prefix without ID_.
                                    fashion.haircolor = head + val;
                                    continue;
                                case "髪型":
                                    if (val == "") { continue; }
                                    fashion.hair = head + "ID_" + val;
                                    continue;
                                case "前髪":
                                    if (val == "") { continue; }
                                    fashion.fronthair = head + "ID_" + val;
                                    continue;
                                case "肌":
                                    if (val != "")
                                    {
                                        fashion.skin = head + val;
                                    }
                                    continue;
                                default:
                                    continue;
                            }

                            data_name = val;

                        }

                        if(flag)
                        {
                            // The first incomplete row stops output for every later row, but the
                            // closing lines below are still written.
                            break;
                        }

                        // face_name starts as the gender prefix alone.
                        string face_name = head;

                        if (mode == "manekin")
                        {

                            // manekin rows always use face00, and they replace any sheet values
                            // for skin and hair color with the 00 values.
                            face_name = head + "ID_face00";
                            fashion.skin = head + "SKIN_00";
                            fashion.haircolor = head + "HAIRCOLOR_00";
                            fashion.face = face_name;

                            // A hat other than ID_SYSTEM_NONE adds a stand. A bag other than
                            // ID_SYSTEM_NONE adds a hook and clears the face.
                            if(fashion.hat != "ID_SYSTEM_NONE")
                            {
                                fashion.stand = head + "ID_stand01_d01";
                            }

                            if(fashion.bag != "ID_SYSTEM_NONE")
                            {
                                fashion.hook = head + "ID_hook00_d01";
                                fashion.face = "ID_SYSTEM_NONE";
                            }

                        }

                        if(mode == "set")
                        {
                            // set rows use face01 and are emitted as a named constant taken from
                            // the 定義名 column.
                            face_name += "ID_face01";
                            fashion.face = face_name;
                            headbinw.WriteLine("static const " + macro_head + data_name + " =");
                        }

                            // Fields are written one per line in a fixed order, and the last one
                            // has no trailing comma.
                            headbinw.WriteLine(macro + "(");

                            headbinw.WriteLine("  " + fashion.skin + ",");
                            headbinw.WriteLine("  " + fashion.haircolor + ",");
                            headbinw.WriteLine("  " + fashion.hat + ",");
                            headbinw.WriteLine("  " + fashion.fronthair + ",");
                            headbinw.WriteLine("  " + fashion.hair + ",");
                            headbinw.WriteLine("  " + fashion.face + ",");
                            headbinw.WriteLine("  " + fashion.tops + ",");
                            headbinw.WriteLine("  " + fashion.bottoms + ",");
                            // Rows with the hero prefix omit the onepiece argument; all other rows
                            // include it.
                            if(head != "hero::")
                            {
                                headbinw.WriteLine("  " + fashion.onepiece + ",");
                            }
                            headbinw.WriteLine("  " + fashion.socks + ",");
                            headbinw.WriteLine("  " + fashion.shoes + ",");
                            headbinw.WriteLine("  " + fashion.bag + ",");
                            headbinw.WriteLine("  " + fashion.bangle + ",");
                            headbinw.WriteLine("  " + fashion.point + ",");
                            headbinw.WriteLine("  " + fashion.stand + ",");
                            headbinw.WriteLine("  " + fashion.hook);


                        if(mode == "manekin")
                        {
                            // Array elements end with a comma, while set declarations end with a
                            // semicolon.
                            headbinw.WriteLine("),");
                        }

                        if(mode == "set")
                        {
                            headbinw.WriteLine(");");
                        }
                    }
                    // Closes the array opened before the row loop.
                    if(mode == "manekin")
                    {
                        headbinw.WriteLine("};");
                    }
                    headbinw.WriteLine("/////////////////////////////////////////////////////////////");
                    headbinw.WriteLine("} // namespace dress_up");
                    headbinw.WriteLine("} // namespace xy_system");

                    // Closing the writer releases the output file before the workbook is closed.
                    headbinw.Close();
                    break;
            }

            // Excel閉じる
            wbook.Close();
            // Quits the Excel instance started at the beginning of Main.
            xlsApp.Quit();
        }
    }
}
