/*
 * Shows the stock movement history from ApiClient in a read-only grid and exports the grid's
 * current contents to a landscape A4 PDF. The constructor builds the controls and then starts
 * loading; Refresh loads again. The export reads only from the grid and never from the API. It
 * therefore writes exactly the visible columns, with the French headers set in LoadHistory, and
 * the rows from the last finished load.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using StockApp.Services;

namespace StockApp
{
    public class MovementHistoryForm : Form
    {
        private DataGridView dgvHistory;
        private Button btnRefresh;
        private Button btnExportPdf;

        public MovementHistoryForm()
        {
            InitUI();
            LoadHistory();
        }
        
        private void InitUI()
        {
            Text = "Historique des mouvements";
            Size = new Size(900, 550);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;

            if (System.IO.File.Exists("Assets/Ico-petit.ico"))
            {
                Icon = new System.Drawing.Icon("Assets/Ico-petit.ico");
            }

            BackColor = UITheme.Background;

            dgvHistory = new DataGridView
            {
                Location = new Point(10, 10),
                Size = new Size(860, 460),
                ReadOnly = true,
                AllowUserToAddRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };

            btnRefresh = new Button
            {
                Text = "Rafraîchir",
                Location = new Point(10, 480),
                Size = new Size(120, 30)
            };
            UITheme.StyleSecondaryButton(btnRefresh);
            btnRefresh.Click += (s, e) => LoadHistory();

            btnExportPdf = new Button
            {
                Text = "Exporter PDF",
                Location = new Point(140, 480),
                Size = new Size(140, 30)
            };
            UITheme.StyleSecondaryButton(btnExportPdf);
            btnExportPdf.Click += BtnExportPdf_Click;

            Controls.Add(dgvHistory);
            Controls.Add(btnRefresh);
            Controls.Add(btnExportPdf);
        }

        /// <summary>
        /// async void lets the constructor start the load without awaiting it, so the grid may fill
        /// after the form is already showing. Setting DataSource to null first drops the old rows
        /// and generated columns before the new list is bound.
        /// </summary>
        private async void LoadHistory()
        {
            dgvHistory.DataSource = null;
            var movements = await ApiClient.GetMovementHistoryAsync();
            dgvHistory.DataSource = movements;

            // Columns are generated from the properties of the returned objects and looked up by
            // name; a name with no column gives null, so each rename is guarded.
            if (dgvHistory.Columns["id"] != null) dgvHistory.Columns["id"].HeaderText = "ID";
            if (dgvHistory.Columns["product_name"] != null) dgvHistory.Columns["product_name"].HeaderText = "Produit";
            if (dgvHistory.Columns["barcode"] != null) dgvHistory.Columns["barcode"].HeaderText = "Code-barres";
            if (dgvHistory.Columns["movement_type"] != null) dgvHistory.Columns["movement_type"].HeaderText = "Type";
            if (dgvHistory.Columns["quantity"] != null) dgvHistory.Columns["quantity"].HeaderText = "Quantité";
            if (dgvHistory.Columns["movement_date"] != null) dgvHistory.Columns["movement_date"].HeaderText = "Date";
            if (dgvHistory.Columns["user_name"] != null) dgvHistory.Columns["user_name"].HeaderText = "Utilisateur";
        }

        private void BtnExportPdf_Click(object sender, EventArgs e)
        {
            // With AllowUserToAddRows off there is no placeholder row, so the count is zero when
            // the list is empty or no load has finished yet.
            if (dgvHistory.Rows.Count == 0)
            {
                MessageBox.Show("Aucune donnée à exporter.");
                return;
            }

            using (var sfd = new SaveFileDialog())
            {
                sfd.Filter = "PDF (*.pdf)|*.pdf";
                // The default name puts year, month and day, then hour and minute, after the
                // prefix, so exports sort by time.
                sfd.FileName = $"Historique_{DateTime.Now:yyyyMMdd_HHmm}.pdf";

                if (sfd.ShowDialog() != DialogResult.OK) return;

                // Any exception thrown while writing the PDF is shown as a message instead of
                // ending the dialog.
                try
                {
                    ExportHistoryPdf(sfd.FileName);
                    MessageBox.Show("PDF généré avec succès !");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur PDF : " + ex.Message);
                }
            }
        }

        private void ExportHistoryPdf(string filePath)
        {
            // FileMode.Create overwrites an existing file at the chosen path.
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                // A4 turned to landscape, with 20-point left and right margins and 35-point top
                // and bottom margins, to give wide tables more room.
                Document doc = new Document(PageSize.A4.Rotate(), 20, 20, 35, 35);
                PdfWriter writer = PdfWriter.GetInstance(doc, fs);
                // The document must be open before any Add call.
                doc.Open();

                // === LOGO ===
                if (System.IO.File.Exists("Assets/Logo.png"))
                {
                    // Scaled to fit within 160 by 70 points while keeping its proportions; if the
                    // file is missing, the logo is simply left out.
                    var logo = iTextSharp.text.Image.GetInstance(Path.GetFullPath("Assets/Logo.png"));
                    logo.ScaleToFit(160f, 70f);
                    logo.Alignment = Element.ALIGN_LEFT;
                    doc.Add(logo);
                }

                // === TITRE ===
                var fontTitle = FontFactory.GetFont("Arial", 16, iTextSharp.text.Font.BOLD);
                var title = new Paragraph("Historique des mouvements", fontTitle);
                title.Alignment = Element.ALIGN_CENTER;
                title.SpacingAfter = 10;
                doc.Add(title);

                // Info export
                string user = Session.CurrentUser?.Username ?? "Inconnu";
                var info = new Paragraph(
                    $"Exporté le {DateTime.Now:dd.MM.yyyy HH:mm} par {user}",
                    FontFactory.GetFont("Arial", 10));
                info.Alignment = Element.ALIGN_CENTER;
                info.SpacingAfter = 15;
                doc.Add(info);

                // === TABLEAU ===
                var visibleCols = dgvHistory.Columns
                    .Cast<DataGridViewColumn>()
                    .Where(c => c.Visible)
                    .ToList();

                // The table width equals the number of visible columns, so cells added one after
                // another wrap into rows. For example, 7 columns and 3 grid rows give 7 header
                // cells and 21 data cells.
                PdfPTable table = new PdfPTable(visibleCols.Count);
                table.WidthPercentage = 100;

                // === HEADER ===
                foreach (var col in visibleCols)
                {
                    var cell = new PdfPCell(new Phrase(col.HeaderText, FontFactory.GetFont("Arial", 10, iTextSharp.text.Font.BOLD)));
                    cell.BackgroundColor = new BaseColor(230, 230, 230);
                    cell.HorizontalAlignment = Element.ALIGN_CENTER;
                    cell.Padding = 5;
                    table.AddCell(cell);
                }

                // === DATA ===
                foreach (DataGridViewRow row in dgvHistory.Rows)
                {
                    if (row.IsNewRow) continue;

                    foreach (var col in visibleCols)
                    {
                        // Cells are read by column name in the same order as the header, and a
                        // null value is written as an empty string.
                        var cell = new PdfPCell(new Phrase(row.Cells[col.Name].Value?.ToString() ?? "",
                            FontFactory.GetFont("Arial", 9)));

                        cell.Padding = 4;
                        table.AddCell(cell);
                    }
                }

                doc.Add(table);
                // Closing the document writes the end of the PDF; this happens inside the using
                // block so it finishes before the file stream is disposed.
                doc.Close();
                writer.Close();
            }
        }
    }
}
