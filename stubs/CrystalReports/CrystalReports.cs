// Stand-in for Crystal Reports (SAP's report renderer, which no registry here serves): only the
// document and viewer members that the program calls. The viewer shows the document's data source
// as a plain read-only grid that fills it.
using System.Data;
using System.Windows.Forms;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument
    {
        internal DataTable DataSource { get; private set; }

        public void SetDataSource(DataTable dataTable)
        {
            DataSource = dataTable;
        }
    }
}

namespace CrystalDecisions.Windows.Forms
{
    using CrystalDecisions.CrystalReports.Engine;

    public class CrystalReportViewer : Control
    {
        private readonly DataGridView _grid;
        private object _reportSource;

        public CrystalReportViewer()
        {
            _grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            };
            Controls.Add(_grid);
        }

        public object ReportSource
        {
            get { return _reportSource; }
            set
            {
                _reportSource = value;
                ReportDocument document = value as ReportDocument;
                _grid.DataSource = document != null ? document.DataSource : null;
            }
        }
    }
}
