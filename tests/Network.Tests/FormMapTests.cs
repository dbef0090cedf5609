/*
 * Opens FormMap on the test thread and pumps its messages until the grid shows this machine's IP,
 * MAC and host name. It then checks that every cell change ran on that same thread. The class
 * belongs to the non-parallel "FormMap" collection declared here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Network.Tests
{
    /// <summary>FormMapを閉じるとこのプロセスのLoggerの書き込みスレッドが終わるため、並列に走るテストがすべて終わってから走らせる</summary>
    [CollectionDefinition("FormMap", DisableParallelization = true)]
    public class FormMapCollection
    {
    }

    [Collection("FormMap")]
    public class FormMapTests
    {
        [Fact]
        public void FormMapListsThisMachineWithItsName()
        {
            AddressInfo own = TestHost.OwnAddress();
            var form = new FormMap();
            try
            {
                form.Show();
                DataGridView grid = form.Controls.OfType<DataGridView>().Single();
                // グリッドのセルはUIスレッド(このスレッド)だけが書き換える
                var threads = new HashSet<int>();
                // Records the thread of each cell change.
                grid.CellValueChanged += (sender, e) => { lock (threads) threads.Add(Thread.CurrentThread.ManagedThreadId); };

                // Application.Runの代わりにメッセージを処理しながら、このマシンの行に名前が出るまで待つ
                Assert.True(TestHost.WaitFor(() =>
                {
                    // Processing pending messages on each poll lets work queued for the UI thread
                    // run.
                    Application.DoEvents();
                    // Column 0 holds the IP, column 1 the MAC, and column 4 the host name, which
                    // is trimmed before comparing.
                    return grid.Rows.Cast<DataGridViewRow>().Any(row =>
                        own.IPAddress.ToString() == Convert.ToString(row.Cells[0].Value) &&
                        own.MacAddress.ToString() == Convert.ToString(row.Cells[1].Value) &&
                        Dns.GetHostName() == Convert.ToString(row.Cells[4].Value).Trim());
                }, 60));
                lock (threads)
                {
                    // The set must hold exactly the test thread; an empty set would also fail, so
                    // at least one change must have happened.
                    Assert.Equal(new[] { Thread.CurrentThread.ManagedThreadId }, threads);
                }
            }
            finally
            {
                // FormClosedがARPのスレッドとInstanceを止める
                form.Close();
            }
        }
    }
}
