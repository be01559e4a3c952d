/*
 * Tests run Form1's lookups against a local HTTP listener on port 80. The lookup tests use the
 * whois stub process, and the redirect test uses a raw socket server. The main test writes a
 * registry file and saves any existing 未注册.txt and 即将到期.txt, so it compares only the lines this
 * run appends, then restores both files. Other tests check the error path with nothing listening
 * and the two static Form1.WebRequest overloads. One overload returns the whole raw reply as a
 * string; the other follows a Location header and returns only the body.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace WebRequestDemo.Tests
{
    /// <summary>
    /// Lookups go to the host in timer1_Tick on port 80, which /etc/hosts points at this machine.
    /// </summary>
    public class LookupTests
    {
        [Fact]
        public void LookupFillsRowsBoxesAndFiles()
        {
            // Expiry dates are relative to today: 29 days out must land in the expiring list and
            // 30 days out must not, so the cut lies between them.
            DateTime today = DateTime.Today;
            string registry = Path.GetTempFileName();
            File.WriteAllLines(registry, new[]
            {
                "soon.com 2020-01-01 reg-a " + today.AddDays(29).ToString("yyyy-MM-dd"),
                "later.com 2020-01-01 reg-a " + today.AddDays(30).ToString("yyyy-MM-dd"),
                "autumn.com 2025-11-08 reg-b " + (today.Year + 2) + "-11-23",
            });
            // The result files sit beside the application. Their old contents are kept so the
            // asserts below look only at what this run appended.
            string freeFile = Path.Combine(Application.StartupPath, "未注册.txt");
            string expiringFile = Path.Combine(Application.StartupPath, "即将到期.txt");
            string freeBefore = File.Exists(freeFile) ? File.ReadAllText(freeFile) : null;
            string expiringBefore = File.Exists(expiringFile) ? File.ReadAllText(expiringFile) : null;
            // StartStub returns only after the stub's first output line, so the listener is up
            // before any lookup starts.
            Process stub = StartStub(registry);
            try
            {
                using (Form1 form = Ui.ShowForm())
                {
                    ListView rows = AddRows(form, "free.com", "soon.com", "later.com", "autumn.com");
                    Button start = Ui.Field<Button>(form, "btnstar");
                    // The first click starts the lookup and the second pauses it, so the button
                    // must read 继续查询 and no row may have been processed yet.
                    start.PerformClick();
                    start.PerformClick();
                    Assert.Equal("继续查询", start.Text);
                    // Pumping lets any queued tick run; with the lookup paused, column 2 must
                    // still stay empty.
                    Application.DoEvents();
                    Assert.All(rows.Items.Cast<ListViewItem>(), row => Assert.Equal("", row.SubItems[2].Text));

                    // The third click resumes the lookup; PumpUntil fails after 30 seconds if any
                    // row still lacks 完成.
                    start.PerformClick();
                    Ui.PumpUntil(() => rows.Items.Cast<ListViewItem>().All(row => row.SubItems[2].Text == "完成"));

                    // free.com is not in the registry, so the stub answers no and the row shows
                    // 未注册.
                    Assert.Equal("未注册", rows.Items[0].SubItems[3].Text);
                    // Registered rows show both dates back in yyyy-MM-dd, converted from the
                    // stub's dd-mon-yyyy.
                    Assert.Equal(new[] { "2020-01-01", today.AddDays(29).ToString("yyyy-MM-dd") }, Dates(rows.Items[1]));
                    Assert.Equal(new[] { "2020-01-01", today.AddDays(30).ToString("yyyy-MM-dd") }, Dates(rows.Items[2]));
                    Assert.Equal(new[] { "2025-11-08", (today.Year + 2) + "-11-23" }, Dates(rows.Items[3]));
                    // Empty lines are dropped so a trailing newline in the box is not counted as a
                    // name.
                    Assert.Equal(new[] { "free.com" }, Ui.Field<TextBox>(form, "textBox1").Lines.Where(l => l != ""));
                    Assert.Equal(new[] { "soon.com" }, Ui.Field<TextBox>(form, "textBox2").Lines.Where(l => l != ""));
                    Assert.Equal("活动线程：0", Ui.Field<Label>(form, "activeThreads").Text);
                    // Substring skips the saved earlier content, so exactly one line must have
                    // been appended to each file.
                    Assert.Equal("free.com" + Environment.NewLine, File.ReadAllText(freeFile).Substring((freeBefore ?? "").Length));
                    Assert.Equal("soon.com" + Environment.NewLine, File.ReadAllText(expiringFile).Substring((expiringBefore ?? "").Length));
                }
            }
            finally
            {
                Stop(stub);
                File.Delete(registry);
                Restore(freeFile, freeBefore);
                Restore(expiringFile, expiringBefore);
            }
        }

        [Fact]
        public void LookupWithNothingAnsweringShowsError()
        {
            using (Form1 form = Ui.ShowForm())
            {
                // With no rows yet, 开始查询 starts nothing.
                Button start = Ui.Field<Button>(form, "btnstar");
                start.PerformClick();
                Thread.Sleep(50);
                Application.DoEvents();
                // The button still reads 开始查询 after the sleep and pump, which shows that no lookup
                // started.
                Assert.Equal("开始查询", start.Text);

                ListView rows = AddRows(form, "free.com");
                // Nothing listens on port 80 in this test, so the request fails and the row is
                // expected to show error.
                start.PerformClick();
                Ui.PumpUntil(() => rows.Items[0].SubItems[2].Text == "完成");
                Assert.Equal("error", rows.Items[0].SubItems[3].Text);
                // A failed lookup must not be listed among the unregistered names.
                Assert.Equal("", Ui.Field<TextBox>(form, "textBox1").Text);
            }
        }

        [Fact]
        public void StringWebRequestReturnsTheWholeReply()
        {
            string registry = Path.GetTempFileName();
            Process stub = StartStub(registry);
            try
            {
                // The registry is an empty file, so the stub answers the two-byte body no; the
                // string overload returns it with the status line and headers.
                string reply = Form1.WebRequest("http://localhost/whois.asp?domain=free.com&anticache=473", "", Encoding.UTF8, "GET", "");
                Assert.StartsWith("HTTP/1.0 200 OK\r\n", reply);
                Assert.Contains("\r\nContent-Length: 2\r\n", reply);
                Assert.EndsWith("\r\n\r\nno", reply);
            }
            finally
            {
                Stop(stub);
                File.Delete(registry);
            }
        }

        [Fact]
        public void ByteWebRequestFollowsLocationAndKeepsTheBody()
        {
            // This server answers two connections in turn: a 302 pointing to /moved?x=1, then a
            // 200 with a five-byte body.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 80);
            listener.Start();
            string[] replies =
            {
                "HTTP/1.0 302 Found\r\nLocation: http://localhost/moved?x=1\r\nContent-Length: 0\r\n\r\n",
                "HTTP/1.0 200 OK\r\nContent-Length: 5\r\n\r\nhello",
            };
            string[] requests = new string[2];
            Thread server = new Thread(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        byte[] buffer = new byte[4096];
                        // Only the first Read is kept as the request text.
                        requests[i] = Encoding.ASCII.GetString(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length));
                        byte[] reply = Encoding.ASCII.GetBytes(replies[i]);
                        client.GetStream().Write(reply, 0, reply.Length);
                    }
                }
            });
            server.Start();
            try
            {
                // The trailing true selects the byte overload, which follows the redirect and
                // returns the body without headers.
                byte[] body = Form1.WebRequest("http://localhost/first", "", Encoding.UTF8, "GET", "", true);
                Assert.Equal("hello", Encoding.ASCII.GetString(body));
                // The second request must use the path and query taken from the Location header.
                Assert.StartsWith("GET /moved?x=1 HTTP/1.0\r\n", requests[1]);
            }
            finally
            {
                // The join has a timeout so a missed second connection cannot hang the test;
                // stopping the listener frees port 80 for the next test.
                server.Join(5000);
                listener.Stop();
            }
        }

        static ListView AddRows(Form1 form, params string[] names)
        {
            ListView rows = Ui.Field<ListView>(form, "listView1");
            for (int i = 0; i < names.Length; i++)
            {
                // Each row has five columns: index, name, progress, then the result or first date,
                // and the second date. All but the first two start empty.
                rows.Items.Add(new ListViewItem(new[] { i.ToString(), names[i], "", "", "" }));
            }
            return rows;
        }

        static string[] Dates(ListViewItem row)
        {
            return new[] { row.SubItems[3].Text, row.SubItems[4].Text };
        }

        /// <summary>Starts the whois stand-in on a registry file; it says one line once it listens.</summary>
        static Process StartStub(string registry)
        {
            Process stub = Ui.Mono("WhoisStub.exe", "\"" + registry + "\"");
            stub.StandardOutput.ReadLine();
            return stub;
        }

        static void Stop(Process stub)
        {
            // Waiting after Kill releases port 80 before the next test binds it.
            stub.Kill();
            stub.WaitForExit();
            stub.Dispose();
        }

        static void Restore(string file, string before)
        {
            // A null value means the file did not exist before, so it is deleted rather than left
            // holding this run's lines.
            if (before == null)
            {
                File.Delete(file);
            }
            else
            {
                File.WriteAllText(file, before);
            }
        }
    }
}
