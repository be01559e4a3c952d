/*
 * Loads or generates domain names into a list view, looks each one up over plain HTTP on worker
 * threads, and sorts the replies into unregistered and expiring-soon lists. Rows enter listView1
 * from a text file or from a pattern of letter and digit tokens. timer1 walks the rows through
 * nextRow and hands each one to demoTh on a background thread, while count tracks lookups in
 * flight against maxThreads. demoTh calls the byte-returning WebRequest overload, tags the reply
 * with its row index and passes it to AppendResultFun, which marshals it to AppendResult on the UI
 * thread. AppendResult lowers count, fills the status, registration and expiry cells, and appends
 * matches to text boxes and to text files beside the executable.
 */
using System.IO;
using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net;
using System.Threading;


namespace WebRequestDemo
{
    /// <summary>
    /// Carries one lookup's request to a worker thread. RowIndex is the listView1 row index, which
    /// comes back with the result so the reply can find its row.
    /// </summary>
    class Parameter
    {
        string _url;
        string _args;
        string _method;
        string _cookie;
        int _rowIndex;

        /// <summary>
        /// Assigns through the properties and stores strings as given; WebRequest later calls
        /// Equals on Args and ToUpper on Method, so those two must be non-null by then.
        /// </summary>
        public Parameter(string url, string args, string method, string cookie, int rowIndex)
        {
            this.Url = url;
            this.Args = args;
            this.Method = method;
            this.Cookie = cookie;
            this.RowIndex = rowIndex;
        }

        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }

        public string Args
        {
            get
            {
                return _args;
            }
            set
            {
                _args = value;
            }
        }

        public string Method
        {
            get
            {
                return _method;
            }
            set
            {
                _method = value;
            }
        }

        public string Cookie
        {
            get
            {
                return _cookie;
            }
            set
            {
                _cookie = value;
            }
        }

        public int RowIndex
        {
            get
            {
                return _rowIndex;
            }
            set
            {
                _rowIndex = value;
            }
        }
    }


    /// <summary>
    /// Lists domains in listView1 with columns ID, name, status, registration and expiry. timer1
    /// starts background lookups, capped by maxThreads.Value, and the results come back to the UI
    /// thread through AppendResultFun.
    /// </summary>
    public class Form1 : Form
    {

        /// <summary>
        /// Matches AppendResult's signature so Invoke can run it on the UI thread with one string
        /// argument.
        /// </summary>
        private delegate void AppendDelegate(string resultStr);

        private Button btnstar;
        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components = null;
        private Random random = new Random();

        private ListView listView1;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        /// <summary>
        /// Index of the next row timer1 dispatches; it starts at 0 and nothing in the form resets
        /// it.
        /// </summary>
        private int nextRow;
        private Button BtnLoadNum;
        private OpenFileDialog openFileDialog1;
        private ColumnHeader columnHeader7;
        private TextBox textBox1;
        private Label label1;
        private Label label2;
        private TextBox textBox2;
        private NumericUpDown maxThreads;
        /// <summary>
        /// Lookups started but not yet reported: timer1_Tick raises it and AppendResult lowers it,
        /// both on the UI thread.
        /// </summary>
        private int count = 0;
        private Label threadsLabel;
        private Label activeThreads;
        private Button button2;
        private Label dm1;
        private Label label3;
        private MaskedTextBox textdm;
        private NumericUpDown dmnum;
        private MaskedTextBox dm4;
        private Label label4;
        private Label label5;
        private System.Windows.Forms.Timer timer2;
        /// <summary>
        /// Held by AppendResult around the count decrement and the status cell update.
        /// </summary>
        Mutex myMutex = new Mutex();
        
        
        /// <summary>
        /// The designer container owns timer1 and timer2, so disposing it also stops and releases
        /// both timers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.btnstar = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader3 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader4 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader7 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.BtnLoadNum = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.maxThreads = new System.Windows.Forms.NumericUpDown();
            this.threadsLabel = new System.Windows.Forms.Label();
            this.activeThreads = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.dm1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.textdm = new System.Windows.Forms.MaskedTextBox();
            this.dmnum = new System.Windows.Forms.NumericUpDown();
            this.dm4 = new System.Windows.Forms.MaskedTextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.maxThreads)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dmnum)).BeginInit();
            this.SuspendLayout();
            // 
            // btnstar
            // 
            this.btnstar.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnstar.Location = new System.Drawing.Point(343, 410);
            this.btnstar.Name = "btnstar";
            this.btnstar.Size = new System.Drawing.Size(168, 71);
            this.btnstar.TabIndex = 0;
            this.btnstar.Text = "开始查询";
            this.btnstar.UseVisualStyleBackColor = true;
            this.btnstar.Click += new System.EventHandler(this.button1_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 10;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[5]{
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader7});
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.Location = new System.Drawing.Point(0, -2);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(335, 406);
            this.listView1.TabIndex = 4;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "ID";
            this.columnHeader1.Width = 35;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "域名";
            this.columnHeader2.Width = 75;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "状态";
            this.columnHeader3.Width = 65;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "注册时间";
            this.columnHeader4.Width = 65;
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "到期时间";
            this.columnHeader7.Width = 65;
            // 
            // BtnLoadNum
            // 
            this.BtnLoadNum.Location = new System.Drawing.Point(232, 412);
            this.BtnLoadNum.Name = "BtnLoadNum";
            this.BtnLoadNum.Size = new System.Drawing.Size(103, 23);
            this.BtnLoadNum.TabIndex = 5;
            this.BtnLoadNum.Text = "导入域名列表";
            this.BtnLoadNum.UseVisualStyleBackColor = true;
            this.BtnLoadNum.Click += new System.EventHandler(this.BtnLoadNum_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(343, 24);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(168, 181);
            this.textBox1.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(341, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 12);
            this.label1.TabIndex = 7;
            this.label1.Text = "未注册域名：";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(341, 208);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(101, 12);
            this.label2.TabIndex = 8;
            this.label2.Text = "30日内到期域名：";
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(343, 223);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox2.Size = new System.Drawing.Size(168, 181);
            this.textBox2.TabIndex = 9;
            // 
            // maxThreads
            // 
            this.maxThreads.Location = new System.Drawing.Point(59, 410);
            this.maxThreads.Name = "maxThreads";
            this.maxThreads.Size = new System.Drawing.Size(43, 21);
            this.maxThreads.TabIndex = 10;
            this.maxThreads.Value = new decimal(new int[4] {
            5,
            0,
            0,
            0});
            // 
            // threadsLabel
            // 
            this.threadsLabel.AutoSize = true;
            this.threadsLabel.Location = new System.Drawing.Point(12, 417);
            this.threadsLabel.Name = "threadsLabel";
            this.threadsLabel.Size = new System.Drawing.Size(41, 12);
            this.threadsLabel.TabIndex = 11;
            this.threadsLabel.Text = "线程：";
            // 
            // activeThreads
            // 
            this.activeThreads.AutoSize = true;
            this.activeThreads.Location = new System.Drawing.Point(108, 417);
            this.activeThreads.Name = "activeThreads";
            this.activeThreads.Size = new System.Drawing.Size(71, 12);
            this.activeThreads.TabIndex = 12;
            this.activeThreads.Text = "活动线程：0";
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(232, 436);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(103, 23);
            this.button2.TabIndex = 13;
            this.button2.Text = "生成域名";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click_1);
            // 
            // dm1
            // 
            this.dm1.AutoSize = true;
            this.dm1.Location = new System.Drawing.Point(12, 446);
            this.dm1.Name = "dm1";
            this.dm1.Size = new System.Drawing.Size(41, 12);
            this.dm1.TabIndex = 14;
            this.dm1.Text = "[数字]";
            this.dm1.Click += new System.EventHandler(this.dm1_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(57, 446);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 12);
            this.label3.TabIndex = 15;
            this.label3.Text = "[字母]";
            this.label3.Click += new System.EventHandler(this.label3_Click);
            // 
            // textdm
            // 
            this.textdm.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.textdm.Location = new System.Drawing.Point(14, 461);
            this.textdm.Name = "textdm";
            this.textdm.Size = new System.Drawing.Size(212, 21);
            this.textdm.TabIndex = 16;
            this.textdm.Text = "字母+字母+数字+数字";
            // 
            // dmnum
            // 
            this.dmnum.Location = new System.Drawing.Point(279, 460);
            this.dmnum.Maximum = new decimal(new int[4] {
            10000,
            0,
            0,
            0});
            this.dmnum.Name = "dmnum";
            this.dmnum.Size = new System.Drawing.Size(56, 21);
            this.dmnum.TabIndex = 17;
            this.dmnum.Value = new decimal(new int[4] {
            300,
            0,
            0,
            0});
            // 
            // dm4
            // 
            this.dm4.Location = new System.Drawing.Point(232, 460);
            this.dm4.Name = "dm4";
            this.dm4.Size = new System.Drawing.Size(41, 21);
            this.dm4.TabIndex = 18;
            this.dm4.Text = ".com";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Enabled = false;
            this.label4.Location = new System.Drawing.Point(104, 446);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(41, 12);
            this.label4.TabIndex = 19;
            this.label4.Text = "[单词]";
            this.label4.Click += new System.EventHandler(this.label4_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Enabled = false;
            this.label5.Location = new System.Drawing.Point(151, 446);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(41, 12);
            this.label5.TabIndex = 20;
            this.label5.Text = "[拼音]";
            this.label5.Click += new System.EventHandler(this.label5_Click);
            // 
            // timer2
            // 
            this.timer2.Enabled = true;
            this.timer2.Interval = 300000;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(517, 493);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.dm4);
            this.Controls.Add(this.dmnum);
            this.Controls.Add(this.textdm);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.dm1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.activeThreads);
            this.Controls.Add(this.threadsLabel);
            this.Controls.Add(this.maxThreads);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.BtnLoadNum);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.btnstar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "域名查询助手1.0 【示例论坛 www.forum.example】";
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.maxThreads)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dmnum)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sends a hand-built HTTP/1.0 request over a raw TCP connection to port 80 of the URL's
        /// host and returns the reply as bytes. It follows Location headers by reconnecting with
        /// the new URL, and it can strip the headers by keeping only the trailing Content-Length
        /// bytes. HTTP/1.0 lets the server close the connection after replying, and that close is
        /// what ends the read loop.
        /// </summary>
        public static byte[] WebRequest(string strUrl, string strArg, System.Text.Encoding ecdHtmlCode, string strMethod, string strCookie, bool IsRemoveHttpHeader)
        {
            byte[] resonpn;
            string resultStr;
            List<byte> list;
            int length;
            // Counts the Location headers followed so far: at most 50 are followed, and the 51st
            // throws.
            int redirects = 0;
            while (true)
            {
                #region 构造请求

                TcpClient clien = new TcpClient();
                // Zero means no timeout, so a server that keeps the connection open holds this
                // thread for as long as it stays open.
                clien.ReceiveTimeout = 0;
                clien.SendTimeout = 0;
                Uri uri = new Uri(strUrl);
                clien.Connect(uri.Host, 80);

                StringBuilder strReqHeader = new StringBuilder();
                // The request line carries only the path and query, because the host goes in the
                // Host header below.
                strReqHeader.AppendFormat("{0} {1} HTTP/1.0\r\n", strMethod.ToUpper(), uri.PathAndQuery);
                strReqHeader.AppendFormat("Accept:*/*\r\n");
                strReqHeader.AppendFormat("Accept-Language:zh-cn\r\n");
                strReqHeader.AppendFormat("User-Agent:Mozilla/5.0 (Windows; U; Windows NT 5.1; zh-CN; rv:1.9.2.15) Gecko/20110303 Firefox/3.6.15\r\n");
                strReqHeader.AppendFormat("Content-type:application/x-www-form-urlencoded\r\n");
                strReqHeader.AppendFormat("Host:{0}\r\n", uri.Host);
                // An empty strArg sends neither a Content-length header nor a body, as with the
                // GET requests demoTh makes.
                if (!strArg.Equals(""))
                {
                    int iArgLength = strArg.ToCharArray().Length;
                    strReqHeader.AppendFormat("Content-length:{0}\r\n", iArgLength.ToString());
                }
                strReqHeader.AppendFormat("Cache-Control:no-cache\r\n");
                // The double CRLF ends the header block, so any body follows directly; an empty
                // cookie still sends an empty Cookie header.
                strReqHeader.AppendFormat("Cookie:{0}\r\n\r\n", strCookie);
                if (!strArg.Equals(""))
                {
                    strReqHeader.AppendFormat("{0}", strArg);
                }
                Encoding ecd = Encoding.Default;
                byte[] request = ecd.GetBytes(strReqHeader.ToString());
                #endregion
                #region 请求

                clien.Client.Send(request);
                #endregion
                #region 返回

                NetworkStream stream = null;
                StreamReader streamReader = null;
                resonpn = new byte[0];
                try
                {
                    stream = clien.GetStream();
                    using (MemoryStream result = new MemoryStream())
                    {
                        byte[] buffer = new byte[1024];
                        int reads;
                        // Read returns 0 only once the server closes the connection, so the loop
                        // gathers the whole reply, headers included.
                        while ((reads = stream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            result.Write(buffer, 0, reads);
                        }
                        resonpn = result.ToArray();
                    }
                }
                catch (Exception)
                {
                    // Any read failure becomes a plain exception with the message error, which
                    // demoTh turns into an error reply for the row.
                    throw new Exception("error");
                }
                finally
                {
                    if (streamReader != null)
                    {
                        streamReader.Close();
                    }
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
                clien.Close();
                // Decoded only for the header searches below; the bytes that are returned stay
                // undecoded.
                resultStr = Encoding.Default.GetString(resonpn);
                list = new List<byte>();

                length = 0;
                // A Location header anywhere in the reply text, matched case-sensitively, sends
                // the loop round again. The new value is passed to new Uri, so it must be an
                // absolute URL.
                Match ml = Regex.Match(resultStr, @"Location:(.*?)\r\n");
                if (!ml.Success)
                {
                    break;
                }
                else
                {
                    if (++redirects > 50)
                    {
                        throw new Exception("error");
                    }
                    strUrl = ml.Groups[1].Value.Trim();
                }
            }

            if (IsRemoveHttpHeader)
            {
                // Keeps only the last Content-Length bytes, which are the body when the header
                // value is accurate. For example, a 300-byte reply declaring Content-Length:120
                // returns bytes 180 through 299. Without the header, the full reply is returned,
                // headers included.
                Match m = Regex.Match(resultStr, @"Content-Length:(.*?)\r\n");
                if (m.Success)
                {
                    // A value that is not a number, is negative or is longer than the reply throws
                    // here instead of indexing outside the array.
                    if (!int.TryParse(m.Groups[1].Value.Trim(), out length) || length < 0 || length > resonpn.Length)
                    {
                        throw new Exception("error");
                    }
                    int idx = resonpn.Length - length;
                    for (int j = idx; j < resonpn.Length; j++)
                    {
                        list.Add(resonpn[j]);
                    }
                    return list.ToArray();
                }
            }

            return resonpn;

            #endregion
        }

        /// <summary>
        /// Sends the same request as the byte overload but follows no redirects, and returns the
        /// whole reply, headers included, as text decoded with ecdHtmlCode.
        /// </summary>
        public static string WebRequest(string strUrl, string strArg, System.Text.Encoding ecdHtmlCode, string strMethod, string strCookie)
        {

            #region 构造请求

            TcpClient clien = new TcpClient();
            Uri uri = new Uri(strUrl);
            clien.Connect(uri.Host, 80);

            StringBuilder strReqHeader = new StringBuilder();
            strReqHeader.AppendFormat("{0} {1} HTTP/1.0\r\n", strMethod.ToUpper(), uri.PathAndQuery);
            strReqHeader.AppendFormat("Accept:*/*\r\n");
            strReqHeader.AppendFormat("Accept-Language:zh-cn\r\n");
            strReqHeader.AppendFormat("User-Agent:Mozilla/5.0 (Windows; U; Windows NT 5.1; zh-CN; rv:1.9.2.15) Gecko/20110303 Firefox/3.6.15\r\n");
            strReqHeader.AppendFormat("Content-type:application/x-www-form-urlencoded\r\n");
            strReqHeader.AppendFormat("Host:{0}\r\n", uri.Host);
            if (!strArg.Equals(""))
            {
                int iArgLength = strArg.ToCharArray().Length;
                strReqHeader.AppendFormat("Content-length:{0}\r\n", iArgLength.ToString());
            }
            strReqHeader.AppendFormat("Cache-Control:no-cache\r\n");
            strReqHeader.AppendFormat("Cookie:{0}\r\n\r\n", strCookie);
            if (!strArg.Equals(""))
            {
                strReqHeader.AppendFormat("{0}", strArg);
            }
            Encoding ecd = Encoding.Default;
            byte[] request = ecd.GetBytes(strReqHeader.ToString());
            #endregion
            #region 请求

            clien.Client.Send(request);
            #endregion
            #region 返回

            NetworkStream stream = clien.GetStream();
            StreamReader streamReader = null;
            string result = string.Empty;
            try
            {
                streamReader = new StreamReader(stream, ecdHtmlCode);
                // ReadToEnd returns only after the server closes the connection.
                result = streamReader.ReadToEnd();
            }
            catch (Exception)
            {
                throw new Exception("error");
            }
            finally
            {
                if (streamReader != null)
                {
                    streamReader.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
            }
            clien.Close();
            return result;
            #endregion
        }

        /// <summary>
        /// Appends Fvalue as one line to FName.txt in the application's startup folder, creating
        /// the file if needed. Write errors are ignored, but the writer is still closed in finally.
        /// </summary>
        private void saveTXT(string Fvalue, string FName)
        {

            StreamWriter sw = File.AppendText(Application.StartupPath + "/" + FName + ".txt");//创建文本文件并写入文本 

            try
            {
                sw.WriteLine(string.Format(Fvalue));   //写入一行文本  
            }
            catch
            {

            }
            finally
            {
                sw.Close();//关闭流  
            }
        }


        /// <summary>
        /// Maps a lowercase three-letter English month abbreviation to its two-digit number, for
        /// example "nov" to "11". Any other text, including capitalised forms, gives an empty
        /// string, and AppendResult then builds a date that DateTime.Parse rejects.
        /// </summary>
        private string MonthNumber(string a)
        {
            string s = "";
            if (a == "jan")
            {
                s = "01";
            }
            else if (a == "feb")
            {
                s = "02";
            }
            else if (a == "mar")
            {
                s = "03";
            }
            else if (a == "apr")
            {
                s = "04";
            }
            else if (a == "may")
            {
                s = "05";
            }
            else if (a == "jun")
            {
                s = "06";
            }
            else if (a == "jul")
            {
                s = "07";
            }
            else if (a == "aug")
            {
                s = "08";
            }
            else if (a == "sep")
            {
                s = "09";
            }
            else if (a == "oct")
            {
                s = "10";
            }
            else if (a == "nov")
            {
                s = "11";
            }
            else if (a == "dec")
            {
                s = "12";
            }
            return s;
        }

        /// <summary>
        /// The button text doubles as the state. Start or Continue resumes dispatching; otherwise
        /// dispatching pauses. Pausing stops only new lookups: threads already running still finish
        /// and fill in their rows. With no rows there is nothing to dispatch, and nothing starts.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            //开始() 暂停() 继续
            if (btnstar.Text == "开始查询" || btnstar.Text == "继续查询")
            {
                if (listView1.Items.Count == 0)
                {
                    return;
                }
                timer1.Start();
                btnstar.Text = "暂停";
            }
            else
            {
                timer1.Stop();
                btnstar.Text = "继续查询";
            }
        }

        /// <summary>
        /// Runs on a worker thread: it fetches the whois reply with headers stripped and hands
        /// "row#reply" back. Any request failure reports "error", so the row still completes and
        /// count still drops.
        /// </summary>
        private void demoTh(object parameter)
        {
            Parameter p = parameter as Parameter;
            if (p != null)
            {
                #region
                string html_data = string.Empty;
                try
                {
                    byte[] result = WebRequest(p.Url, p.Args, Encoding.Default, "GET", p.Cookie, true);
                    html_data = Encoding.Default.GetString(result);
                }
                catch (Exception)
                {
                    html_data = "error";
                }
                // The row index goes first so AppendResult can split at the first '#', even when
                // the reply itself contains '#'.
                AppendResultFun(Convert.ToString(p.RowIndex) + "#" + html_data);
                #endregion
            }
        }



        /// <summary>
        /// Fires every 10 ms and starts at most one lookup per tick, only while count is below
        /// maxThreads.Value. With maxThreads at 5, up to five lookups run at once, and a tick at the
        /// limit does nothing. button1_Click starts it only once rows exist.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {

            if (count < maxThreads.Value)
            {
                // SubItems[1] is the domain column, filled by BtnLoadNum_Click or button2_Click_1.
                string Dname = listView1.Items[nextRow].SubItems[1].Text;
                Parameter parameter = new Parameter("http://chaojizhan.com/whois.asp?domain=" + Dname + "&anticache=473", "", "GET", "", nextRow);
                listView1.Items[nextRow].SubItems[2].Text = "查询中..";

                // count rises here on the UI thread before the thread starts, so the next tick
                // already sees the slot taken.
                count++;
                activeThreads.Text = "活动线程：" + Convert.ToString(count);

                System.Threading.Thread thd = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(demoTh));
                // A background thread does not keep the process alive after the form closes.
                thd.IsBackground = true;
                thd.Start(parameter);

                // nextRow advances only while rows remain. Dispatching the last row disables timer1
                // and leaves nextRow on that row.
                if (nextRow < listView1.Items.Count - 1)
                {
                    nextRow++;
                }
                else
                {
                    timer1.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Invoke blocks the worker until AppendResult finishes on the UI thread. Exceptions from
        /// AppendResult, such as an unexpected reply format, are swallowed here, so the worker
        /// thread ends quietly; a reply that does not parse leaves error in its row.
        /// </summary>
        private void AppendResultFun(string htmlCode)
        {
            try
            {
                this.Invoke(new AppendDelegate(this.AppendResult), new object[] { htmlCode });
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs on the UI thread. The input is "&lt;row&gt;#&lt;reply&gt;", split at the first '#';
        /// for example, "12#..." targets row 12. The checks run in order: a reply containing
        /// "error" marks the row as failed, one containing "no" but no '|' marks it unregistered,
        /// and one containing '|' is read as registration|...|expiry with dates in dd-mon-yyyy
        /// form, so "nov" in a date does not count as "no". Anything else is shown as it stands.
        /// </summary>
        private void AppendResult(string htmlCode)
        {
            // The text before the first '#' gives the row and the rest is the reply; for example,
            // "3#no" gives row 3 and reply "no".
            int row = int.Parse(htmlCode.Substring(0, htmlCode.IndexOf("#")));
            htmlCode = htmlCode.Substring(htmlCode.IndexOf("#") + 1, htmlCode.Length - htmlCode.IndexOf("#") - 1);
            string cellText = "";
            string registered = "";

            try
            {
                myMutex.WaitOne();
                // count drops before any parsing, so a reply that later throws still frees its
                // slot for timer1.
                count--;
                this.listView1.Items[row].SubItems[2].Text = "完成";
            }
            catch
            {

            }
            finally
            {
                myMutex.ReleaseMutex();
            }

            activeThreads.Text = "活动线程：" + Convert.ToString(count);
            string Domain = listView1.Items[row].SubItems[1].Text;
            if (htmlCode.IndexOf("error") > -1)
            {
                cellText = "error";
            }
            else
            {
                if (htmlCode.IndexOf("no") > -1 && htmlCode.IndexOf("|") < 0)
                {
                    cellText = "未注册";
                    // Unregistered domains are listed in textBox1 and also appended to the
                    // unregistered file through saveTXT.
                    textBox1.AppendText(Domain + "\r\n");
                    saveTXT(Domain, "未注册");
                }
                else
                {
                    if (htmlCode.IndexOf("|") > -1)
                    {
                        // Stays until the reply parses: fewer than three fields or an unknown
                        // month throws below.
                        listView1.Items[row].SubItems[3].Text = "error";
                        // split[0] is the registration date and split[2] the expiry date; split[1]
                        // is never read.
                        string[] split = htmlCode.Split('|');
                        foreach (string s in split)
                        {
                            Console.WriteLine(s.ToString());
                        }
                        registered = split[0];

                        string expires = split[2];

                        string[] expiresParts = expires.Split('-');
                        foreach (string s in expiresParts)
                        {
                            Console.WriteLine(s.ToString());
                        }

                        expiresParts[1] = MonthNumber(expiresParts[1]);

                        // Rebuilds dd-mon-yyyy as yyyy-MM-dd, with the month taken from
                        // MonthNumber, so DateTime.Parse reads it in a fixed order.
                        cellText = expiresParts[2].Trim() + "-" + expiresParts[1].Trim() + "-" + expiresParts[0].Trim();

                        DateTime expiryDate = DateTime.Parse(cellText);

                        // Today at midnight, so remaining.Days counts whole calendar days from
                        // today.
                        DateTime today = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd"));



                        TimeSpan remaining = expiryDate - today;//得到两个日期之间的间隔   

                        int days = remaining.Days;
                        // Fewer than 30 days, including dates already past, which give negative
                        // days, goes to textBox2 and the expiring-soon file. For example, 29 days
                        // qualifies and 30 does not.
                        if (days < 30)
                        {
                            textBox2.AppendText(Domain + "\r\n");
                            saveTXT(Domain, "即将到期");
                        }


                        // The expiry date is written to column 4 only after it parses, so a reply
                        // whose registration date fails can still show its expiry.
                        listView1.Items[row].SubItems[4].Text = cellText;


                        string[] registeredParts = registered.Split('-');
                        foreach (string s in registeredParts)
                        {
                            Console.WriteLine(s.ToString());
                        }

                        registeredParts[1] = MonthNumber(registeredParts[1]);

                        // The registration date is reformatted the same way and written to column
                        // 3 by the final line.
                        cellText = registeredParts[2].Trim() + "-" + registeredParts[1].Trim() + "-" + registeredParts[0].Trim();
                    }
                    else
                    {
                        // A reply that matches no rule is shown unchanged in the registration
                        // column.
                        cellText = htmlCode;
                    }
                }
            }
            // Column 3 always receives cellText: error, the unregistered marker, the registration
            // date or the raw reply.
            listView1.Items[row].SubItems[3].Text = cellText;
        }

        private void button2_Click(object sender, EventArgs e)
        {

        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Appends one row for each line of the chosen file, including blank lines, after any rows
        /// already present. The ID column is the line's index in that file, so IDs restart at 0 for
        /// each file loaded.
        /// </summary>
        private void BtnLoadNum_Click(object sender, EventArgs e)
        {
            openFileDialog1.Filter = "txt文件|*.txt";
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string[] WName = File.ReadAllLines(openFileDialog1.FileName);

                for (int i = 0; i < WName.Length; i++)
                {
                    string name = WName[i];
                    listView1.Items.Add(i.ToString());
                    // The name is followed by four empty subitems so that SubItems[2] through [4]
                    // exist when timer1_Tick and AppendResult write to them.
                    listView1.Items[listView1.Items.Count - 1].SubItems.Add(name);
                    listView1.Items[listView1.Items.Count - 1].SubItems.Add("");
                    listView1.Items[listView1.Items.Count - 1].SubItems.Add("");
                    listView1.Items[listView1.Items.Count - 1].SubItems.Add("");
                    listView1.Items[listView1.Items.Count - 1].SubItems.Add("");
                }
            }
        }

        public string GetLowerCase()
        {
            // random.Next(97, 123) returns 97 through 122, the character codes of a through z.
            int d = random.Next(97, 123);
            return ((char)d).ToString();
        }

        /// <summary>
        /// Generates dmnum.Value domains from the '+'-separated pattern in textdm. Each 数字 token
        /// becomes one random digit from 0 to 9, each 字母 token becomes one random lowercase letter,
        /// and any other token is copied literally. dm4's text is then appended. For example,
        /// 字母+字母+数字+数字 with .com gives names of the form two letters, two digits, .com. Generated
        /// names are not checked for duplicates.
        /// </summary>
        private void button2_Click_1(object sender, EventArgs e)
        {
            int num,i;
            string Words = "";
            string strr = textdm.Text;
            string[] split = strr.Split('+');
            string[] split1 = strr.Split('+');
            foreach (string s in split1)
            {
                Console.WriteLine(s.ToString());
            }

            for (i = 0; i < dmnum.Value; i++)
            {
                Words = "";
                for (int j = 0; j < (split1.GetLength(0)); j++)
                {
                    // split is refilled from split1 on every pass, so each name starts from the
                    // raw tokens rather than the previous name's values.
                    split[j] = split1[j];
                    if (split[j] == "数字")
                    {
                        split[j] = random.Next(10).ToString();
                    }
                    if (split[j] == "字母")
                    {
                        split[j] = GetLowerCase();
                    }
                    Words = Words + split[j];
                }

                // New rows go after the existing ones, so the ID continues from the current row
                // count.
                num = listView1.Items.Count;
                listView1.Items.Add(num.ToString());
                listView1.Items[num].SubItems.Add(Words + dm4.Text);
                listView1.Items[num].SubItems.Add("");
                listView1.Items[num].SubItems.Add("");
                listView1.Items[num].SubItems.Add("");
                listView1.Items[num].SubItems.Add("");
            }
        }

        /// <summary>
        /// Appends a digit token, with a '+' separator unless textdm is empty.
        /// </summary>
        private void dm1_Click(object sender, EventArgs e)
        {
            if (textdm.Text != "")
            {
                textdm.AppendText("+");
            }
            textdm.AppendText("数字");

        }

        /// <summary>
        /// Appends a letter token, with a '+' separator unless textdm is empty.
        /// </summary>
        private void label3_Click(object sender, EventArgs e)
        {
            if (textdm.Text != "")
            {
                textdm.AppendText("+");
            }
            textdm.AppendText("字母");
        }

        /// <summary>
        /// button2_Click_1 has no case for this token, so a generated name would contain it
        /// literally.
        /// </summary>
        private void label4_Click(object sender, EventArgs e)
        {
            if (textdm.Text != "")
            {
                textdm.AppendText("+");
            }
            textdm.AppendText("单词");
        }

        /// <summary>
        /// button2_Click_1 has no case for this token either, so it too would be copied literally
        /// into names.
        /// </summary>
        private void label5_Click(object sender, EventArgs e)
        {
            if (textdm.Text != "")
            {
                textdm.AppendText("+");
            }
            textdm.AppendText("拼音");
        }

        /// <summary>
        /// Opens a web page in the default browser at startup and ignores any failure to launch it.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {

            try
            {
                System.Diagnostics.Process.Start("http://www.forum.example");
            }
            catch
            {

            }
        }

        /// <summary>
        /// With its 300000 ms interval, this first fires five minutes after startup, opens another
        /// page and then disables itself, so it runs once.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {

            try
            {
                System.Diagnostics.Process.Start("http://www.forum.example/forum.php?mod=forumdisplay&fid=57");
            }
            catch
            {

            }
            timer2.Enabled = false;
        }


    }
}
