using System.Windows.Forms;

namespace BrineVan
{
	partial class FormMain
	{
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// Disposes resources used by the form.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			this.listProtokoll = new System.Windows.Forms.ListBox();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.chLANTAZO_pruefen = new System.Windows.Forms.CheckBox();
			this.chPLUDetail = new System.Windows.Forms.CheckBox();
			this.chBediener = new System.Windows.Forms.CheckBox();
			this.chSparten = new System.Windows.Forms.CheckBox();
			this.chPLU = new System.Windows.Forms.CheckBox();
			this.chTagSpa = new System.Windows.Forms.CheckBox();
			this.chTagSpaKel = new System.Windows.Forms.CheckBox();
			this.chMonSpa = new System.Windows.Forms.CheckBox();
			this.chMonSpaKel = new System.Windows.Forms.CheckBox();
			this.chPLUMonatlich = new System.Windows.Forms.CheckBox();
			this.chJournalMonatlich = new System.Windows.Forms.CheckBox();
			this.edMandant = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.chJournal = new System.Windows.Forms.CheckBox();
			this.chExportLANTAZO = new System.Windows.Forms.CheckBox();
			this.cbKassaID = new System.Windows.Forms.ComboBox();
			this.butClrKassa = new System.Windows.Forms.Button();
			this.butSelKassa = new System.Windows.Forms.Button();
			this.lbDieKassa = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.lbKassaID = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.lbLfdPath = new System.Windows.Forms.Label();
			this.butAES = new System.Windows.Forms.Button();
			this.edAES = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.butPRG = new System.Windows.Forms.Button();
			this.edPRG = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.chCryptoContainer = new System.Windows.Forms.CheckBox();
			this.butStart = new System.Windows.Forms.Button();
			this.butLANTAZO_Ziel = new System.Windows.Forms.Button();
			this.edLANTAZO_Ziel = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cbMonateSel = new System.Windows.Forms.ComboBox();
			this.butMonateSel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// listProtokoll
			// 
			this.listProtokoll.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listProtokoll.FormattingEnabled = true;
			this.listProtokoll.HorizontalScrollbar = true;
			this.listProtokoll.IntegralHeight = false;
			this.listProtokoll.Location = new System.Drawing.Point(0, 0);
			this.listProtokoll.Name = "listProtokoll";
			this.listProtokoll.Size = new System.Drawing.Size(211, 435);
			this.listProtokoll.TabIndex = 20;
			this.listProtokoll.DragDrop += new System.Windows.Forms.DragEventHandler(this.FormMain_DragDrop);
			this.listProtokoll.DragEnter += new System.Windows.Forms.DragEventHandler(this.fileDragEnter);
			// 
			// splitContainer1
			// 
			this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.listProtokoll);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.AllowDrop = true;
			this.splitContainer1.Panel2.Controls.Add(this.chLANTAZO_pruefen);
			this.splitContainer1.Panel2.Controls.Add(this.chPLUDetail);
			this.splitContainer1.Panel2.Controls.Add(this.chBediener);
			this.splitContainer1.Panel2.Controls.Add(this.chSparten);
			this.splitContainer1.Panel2.Controls.Add(this.chPLU);
			this.splitContainer1.Panel2.Controls.Add(this.chTagSpa);
			this.splitContainer1.Panel2.Controls.Add(this.chTagSpaKel);
			this.splitContainer1.Panel2.Controls.Add(this.chMonSpa);
			this.splitContainer1.Panel2.Controls.Add(this.chMonSpaKel);
			this.splitContainer1.Panel2.Controls.Add(this.chPLUMonatlich);
			this.splitContainer1.Panel2.Controls.Add(this.chJournalMonatlich);
			this.splitContainer1.Panel2.Controls.Add(this.edMandant);
			this.splitContainer1.Panel2.Controls.Add(this.label6);
			this.splitContainer1.Panel2.Controls.Add(this.chJournal);
			this.splitContainer1.Panel2.Controls.Add(this.chExportLANTAZO);
			this.splitContainer1.Panel2.Controls.Add(this.cbKassaID);
			this.splitContainer1.Panel2.Controls.Add(this.butClrKassa);
			this.splitContainer1.Panel2.Controls.Add(this.butSelKassa);
			this.splitContainer1.Panel2.Controls.Add(this.lbDieKassa);
			this.splitContainer1.Panel2.Controls.Add(this.panel2);
			this.splitContainer1.Panel2.Controls.Add(this.lbKassaID);
			this.splitContainer1.Panel2.Controls.Add(this.label5);
			this.splitContainer1.Panel2.Controls.Add(this.lbLfdPath);
			this.splitContainer1.Panel2.Controls.Add(this.butAES);
			this.splitContainer1.Panel2.Controls.Add(this.edAES);
			this.splitContainer1.Panel2.Controls.Add(this.label4);
			this.splitContainer1.Panel2.Controls.Add(this.butPRG);
			this.splitContainer1.Panel2.Controls.Add(this.edPRG);
			this.splitContainer1.Panel2.Controls.Add(this.label3);
			this.splitContainer1.Panel2.Controls.Add(this.chCryptoContainer);
			this.splitContainer1.Panel2.Controls.Add(this.butStart);
			this.splitContainer1.Panel2.Controls.Add(this.butLANTAZO_Ziel);
			this.splitContainer1.Panel2.Controls.Add(this.edLANTAZO_Ziel);
			this.splitContainer1.Panel2.Controls.Add(this.label2);
			this.splitContainer1.Panel2.Controls.Add(this.cbMonateSel);
			this.splitContainer1.Panel2.Controls.Add(this.butMonateSel);
			this.splitContainer1.Panel2.Controls.Add(this.label1);
			this.splitContainer1.Panel2.DragDrop += new System.Windows.Forms.DragEventHandler(this.FormMain_DragDrop);
			this.splitContainer1.Panel2.DragEnter += new System.Windows.Forms.DragEventHandler(this.fileDragEnter);
			this.splitContainer1.Size = new System.Drawing.Size(880, 437);
			this.splitContainer1.SplitterDistance = 213;
			this.splitContainer1.TabIndex = 46;
			// 
			// chLANTAZO_pruefen
			// 
			this.chLANTAZO_pruefen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chLANTAZO_pruefen.AutoSize = true;
			this.chLANTAZO_pruefen.Checked = true;
			this.chLANTAZO_pruefen.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chLANTAZO_pruefen.Location = new System.Drawing.Point(556, 116);
			this.chLANTAZO_pruefen.Name = "chLANTAZO_pruefen";
			this.chLANTAZO_pruefen.Size = new System.Drawing.Size(81, 17);
			this.chLANTAZO_pruefen.TabIndex = 82;
			this.chLANTAZO_pruefen.Text = "LANTAZO prüfen";
			this.chLANTAZO_pruefen.UseVisualStyleBackColor = true;
			// 
			// chPLUDetail
			// 
			this.chPLUDetail.AutoSize = true;
			this.chPLUDetail.Location = new System.Drawing.Point(256, 33);
			this.chPLUDetail.Name = "chPLUDetail";
			this.chPLUDetail.Size = new System.Drawing.Size(99, 17);
			this.chPLUDetail.TabIndex = 81;
			this.chPLUDetail.Text = "Artikel Summen";
			this.chPLUDetail.UseVisualStyleBackColor = true;
			// 
			// chBediener
			// 
			this.chBediener.AutoSize = true;
			this.chBediener.Location = new System.Drawing.Point(130, 33);
			this.chBediener.Name = "chBediener";
			this.chBediener.Size = new System.Drawing.Size(96, 17);
			this.chBediener.TabIndex = 78;
			this.chBediener.Text = "Bediener Prog.";
			this.chBediener.UseVisualStyleBackColor = true;
			// 
			// chSparten
			// 
			this.chSparten.AutoSize = true;
			this.chSparten.Location = new System.Drawing.Point(130, 57);
			this.chSparten.Name = "chSparten";
			this.chSparten.Size = new System.Drawing.Size(91, 17);
			this.chSparten.TabIndex = 79;
			this.chSparten.Text = "Sparten Prog.";
			this.chSparten.UseVisualStyleBackColor = true;
			// 
			// chPLU
			// 
			this.chPLU.AutoSize = true;
			this.chPLU.Location = new System.Drawing.Point(130, 80);
			this.chPLU.Name = "chPLU";
			this.chPLU.Size = new System.Drawing.Size(97, 17);
			this.chPLU.TabIndex = 80;
			this.chPLU.Text = "PLU Programm";
			this.chPLU.UseVisualStyleBackColor = true;
			// 
			// chTagSpa
			// 
			this.chTagSpa.AutoSize = true;
			this.chTagSpa.Location = new System.Drawing.Point(256, 56);
			this.chTagSpa.Name = "chTagSpa";
			this.chTagSpa.Size = new System.Drawing.Size(85, 17);
			this.chTagSpa.TabIndex = 74;
			this.chTagSpa.Text = "Tag Sparten";
			this.chTagSpa.UseVisualStyleBackColor = true;
			// 
			// chTagSpaKel
			// 
			this.chTagSpaKel.AutoSize = true;
			this.chTagSpaKel.Location = new System.Drawing.Point(256, 79);
			this.chTagSpaKel.Name = "chTagSpaKel";
			this.chTagSpaKel.Size = new System.Drawing.Size(90, 17);
			this.chTagSpaKel.TabIndex = 75;
			this.chTagSpaKel.Text = "Tag Bediener";
			this.chTagSpaKel.UseVisualStyleBackColor = true;
			// 
			// chMonSpa
			// 
			this.chMonSpa.AutoSize = true;
			this.chMonSpa.Location = new System.Drawing.Point(256, 102);
			this.chMonSpa.Name = "chMonSpa";
			this.chMonSpa.Size = new System.Drawing.Size(87, 17);
			this.chMonSpa.TabIndex = 76;
			this.chMonSpa.Text = "Mon Sparten";
			this.chMonSpa.UseVisualStyleBackColor = true;
			// 
			// chMonSpaKel
			// 
			this.chMonSpaKel.AutoSize = true;
			this.chMonSpaKel.Location = new System.Drawing.Point(256, 125);
			this.chMonSpaKel.Name = "chMonSpaKel";
			this.chMonSpaKel.Size = new System.Drawing.Size(92, 17);
			this.chMonSpaKel.TabIndex = 77;
			this.chMonSpaKel.Text = "Mon Bediener";
			this.chMonSpaKel.UseVisualStyleBackColor = true;
			// 
			// chPLUMonatlich
			// 
			this.chPLUMonatlich.AutoSize = true;
			this.chPLUMonatlich.Location = new System.Drawing.Point(363, 125);
			this.chPLUMonatlich.Name = "chPLUMonatlich";
			this.chPLUMonatlich.Size = new System.Drawing.Size(72, 17);
			this.chPLUMonatlich.TabIndex = 73;
			this.chPLUMonatlich.Text = "Monatlich";
			this.chPLUMonatlich.UseVisualStyleBackColor = true;
			// 
			// chJournalMonatlich
			// 
			this.chJournalMonatlich.AutoSize = true;
			this.chJournalMonatlich.Location = new System.Drawing.Point(391, 102);
			this.chJournalMonatlich.Name = "chJournalMonatlich";
			this.chJournalMonatlich.Size = new System.Drawing.Size(72, 17);
			this.chJournalMonatlich.TabIndex = 72;
			this.chJournalMonatlich.Text = "Monatlich";
			this.chJournalMonatlich.UseVisualStyleBackColor = true;
			// 
			// edMandant
			// 
			this.edMandant.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.edMandant.Location = new System.Drawing.Point(500, 185);
			this.edMandant.Name = "edMandant";
			this.edMandant.Size = new System.Drawing.Size(149, 20);
			this.edMandant.TabIndex = 71;
			// 
			// label6
			// 
			this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(442, 188);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(52, 13);
			this.label6.TabIndex = 70;
			this.label6.Text = "Mandant:";
			// 
			// chJournal
			// 
			this.chJournal.AutoSize = true;
			this.chJournal.Checked = true;
			this.chJournal.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chJournal.Location = new System.Drawing.Point(363, 79);
			this.chJournal.Name = "chJournal";
			this.chJournal.Size = new System.Drawing.Size(100, 17);
			this.chJournal.TabIndex = 69;
			this.chJournal.Text = "Journal Dateien";
			this.chJournal.UseVisualStyleBackColor = true;
			// 
			// chExportLANTAZO
			// 
			this.chExportLANTAZO.AutoSize = true;
			this.chExportLANTAZO.Checked = true;
			this.chExportLANTAZO.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chExportLANTAZO.Location = new System.Drawing.Point(363, 56);
			this.chExportLANTAZO.Name = "chExportLANTAZO";
			this.chExportLANTAZO.Size = new System.Drawing.Size(76, 17);
			this.chExportLANTAZO.TabIndex = 68;
			this.chExportLANTAZO.Text = "LANTAZO Datei";
			this.chExportLANTAZO.UseVisualStyleBackColor = true;
			// 
			// cbKassaID
			// 
			this.cbKassaID.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbKassaID.FormattingEnabled = true;
			this.cbKassaID.Location = new System.Drawing.Point(87, 185);
			this.cbKassaID.Name = "cbKassaID";
			this.cbKassaID.Size = new System.Drawing.Size(221, 21);
			this.cbKassaID.TabIndex = 67;
			// 
			// butClrKassa
			// 
			this.butClrKassa.BackColor = System.Drawing.Color.Transparent;
			this.butClrKassa.Image = global::BrineVan.Properties.Resources.clr;
			this.butClrKassa.Location = new System.Drawing.Point(16, 10);
			this.butClrKassa.Name = "butClrKassa";
			this.butClrKassa.Size = new System.Drawing.Size(19, 19);
			this.butClrKassa.TabIndex = 66;
			this.butClrKassa.UseVisualStyleBackColor = false;
			this.butClrKassa.Click += new System.EventHandler(this.butClrKassa_Click);
			// 
			// butSelKassa
			// 
			this.butSelKassa.BackColor = System.Drawing.Color.Moccasin;
			this.butSelKassa.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.butSelKassa.Location = new System.Drawing.Point(16, 33);
			this.butSelKassa.Name = "butSelKassa";
			this.butSelKassa.Size = new System.Drawing.Size(92, 77);
			this.butSelKassa.TabIndex = 65;
			this.butSelKassa.Text = "Stamm Wahl";
			this.butSelKassa.UseVisualStyleBackColor = false;
			this.butSelKassa.Click += new System.EventHandler(this.butSelKassa_Click);
			// 
			// lbDieKassa
			// 
			this.lbDieKassa.AutoSize = true;
			this.lbDieKassa.Location = new System.Drawing.Point(44, 13);
			this.lbDieKassa.Name = "lbDieKassa";
			this.lbDieKassa.Size = new System.Drawing.Size(64, 13);
			this.lbDieKassa.TabIndex = 64;
			this.lbDieKassa.Text = "Die-KASSA:";
			// 
			// panel2
			// 
			this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel2.Location = new System.Drawing.Point(8, 148);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(646, 2);
			this.panel2.TabIndex = 63;
			// 
			// lbKassaID
			// 
			this.lbKassaID.AutoSize = true;
			this.lbKassaID.Location = new System.Drawing.Point(18, 188);
			this.lbKassaID.Name = "lbKassaID";
			this.lbKassaID.Size = new System.Drawing.Size(53, 13);
			this.lbKassaID.TabIndex = 62;
			this.lbKassaID.Text = "Kassa ID:";
			// 
			// label5
			// 
			this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(12, 413);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(137, 13);
			this.label5.TabIndex = 61;
			this.label5.Text = "(Drag and Drop geht immer)";
			// 
			// lbLfdPath
			// 
			this.lbLfdPath.AutoSize = true;
			this.lbLfdPath.Location = new System.Drawing.Point(18, 160);
			this.lbLfdPath.Name = "lbLfdPath";
			this.lbLfdPath.Size = new System.Drawing.Size(143, 13);
			this.lbLfdPath.TabIndex = 60;
			this.lbLfdPath.Text = "Laufende Dateien LFD-Pfad:";
			// 
			// butAES
			// 
			this.butAES.AllowDrop = true;
			this.butAES.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.butAES.BackColor = System.Drawing.Color.Moccasin;
			this.butAES.Location = new System.Drawing.Point(573, 370);
			this.butAES.Name = "butAES";
			this.butAES.Size = new System.Drawing.Size(76, 23);
			this.butAES.TabIndex = 59;
			this.butAES.Text = "Auswahl";
			this.butAES.UseVisualStyleBackColor = false;
			this.butAES.Click += new System.EventHandler(this.butAES_Click);
			this.butAES.DragDrop += new System.Windows.Forms.DragEventHandler(this.edAES_DragDrop);
			this.butAES.DragEnter += new System.Windows.Forms.DragEventHandler(this.fileDragEnter);
			// 
			// edAES
			// 
			this.edAES.AllowDrop = true;
			this.edAES.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.edAES.Location = new System.Drawing.Point(16, 372);
			this.edAES.Name = "edAES";
			this.edAES.Size = new System.Drawing.Size(551, 20);
			this.edAES.TabIndex = 58;
			this.edAES.DragDrop += new System.Windows.Forms.DragEventHandler(this.edAES_DragDrop);
			this.edAES.DragEnter += new System.Windows.Forms.DragEventHandler(this.fileDragEnter);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(19, 341);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(241, 26);
			this.label4.TabIndex = 57;
			this.label4.Text = "AES-Schlüssel: [*.key], Kassa_Registrierung.xml,\r\ncryptographicMaterialContainer.j" +
				"son oder Eingabe";
			// 
			// butPRG
			// 
			this.butPRG.AllowDrop = true;
			this.butPRG.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.butPRG.BackColor = System.Drawing.Color.Moccasin;
			this.butPRG.Location = new System.Drawing.Point(573, 307);
			this.butPRG.Name = "butPRG";
			this.butPRG.Size = new System.Drawing.Size(76, 23);
			this.butPRG.TabIndex = 56;
			this.butPRG.Text = "Auswahl";
			this.butPRG.UseVisualStyleBackColor = false;
			this.butPRG.Click += new System.EventHandler(this.CertImport_Click);
			this.butPRG.DragDrop += new System.Windows.Forms.DragEventHandler(this.CertImport_DragDrop);
			this.butPRG.DragEnter += new System.Windows.Forms.DragEventHandler(this.fileDragEnter);
			// 
			// edPRG
			// 
			this.edPRG.AllowDrop = true;
			this.edPRG.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.edPRG.Location = new System.Drawing.Point(15, 309);
			this.edPRG.Name = "edPRG";
			this.edPRG.Size = new System.Drawing.Size(552, 20);
			this.edPRG.TabIndex = 55;
			this.edPRG.DragDrop += new System.Windows.Forms.DragEventHandler(this.CertImport_DragDrop);
			this.edPRG.DragEnter += new System.Windows.Forms.DragEventHandler(this.fileDragEnter);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(18, 291);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(204, 13);
			this.label3.TabIndex = 54;
			this.label3.Text = "Signatur Zertifikat aus: [*.PRG]  [ATU*.txt]";
			// 
			// chCryptoContainer
			// 
			this.chCryptoContainer.AutoSize = true;
			this.chCryptoContainer.Checked = true;
			this.chCryptoContainer.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chCryptoContainer.Location = new System.Drawing.Point(363, 33);
			this.chCryptoContainer.Name = "chCryptoContainer";
			this.chCryptoContainer.Size = new System.Drawing.Size(104, 17);
			this.chCryptoContainer.TabIndex = 53;
			this.chCryptoContainer.Text = "Crypto Container";
			this.chCryptoContainer.UseVisualStyleBackColor = true;
			// 
			// butStart
			// 
			this.butStart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.butStart.BackColor = System.Drawing.Color.Red;
			this.butStart.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.butStart.ForeColor = System.Drawing.Color.Gold;
			this.butStart.Location = new System.Drawing.Point(556, 24);
			this.butStart.Name = "butStart";
			this.butStart.Size = new System.Drawing.Size(93, 77);
			this.butStart.TabIndex = 52;
			this.butStart.Text = "Start";
			this.butStart.UseVisualStyleBackColor = false;
			this.butStart.Click += new System.EventHandler(this.butStart_Click);
			// 
			// butLANTAZO_Ziel
			// 
			this.butLANTAZO_Ziel.AllowDrop = true;
			this.butLANTAZO_Ziel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.butLANTAZO_Ziel.BackColor = System.Drawing.Color.Moccasin;
			this.butLANTAZO_Ziel.Location = new System.Drawing.Point(573, 238);
			this.butLANTAZO_Ziel.Name = "butLANTAZO_Ziel";
			this.butLANTAZO_Ziel.Size = new System.Drawing.Size(76, 23);
			this.butLANTAZO_Ziel.TabIndex = 51;
			this.butLANTAZO_Ziel.Text = "Auswahl";
			this.butLANTAZO_Ziel.UseVisualStyleBackColor = false;
			this.butLANTAZO_Ziel.Click += new System.EventHandler(this.butLANTAZO_Ziel_Click);
			this.butLANTAZO_Ziel.DragDrop += new System.Windows.Forms.DragEventHandler(this.edLANTAZO_Ziel_DragDrop);
			this.butLANTAZO_Ziel.DragEnter += new System.Windows.Forms.DragEventHandler(this.fileDragEnter);
			// 
			// edLANTAZO_Ziel
			// 
			this.edLANTAZO_Ziel.AllowDrop = true;
			this.edLANTAZO_Ziel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.edLANTAZO_Ziel.Location = new System.Drawing.Point(87, 240);
			this.edLANTAZO_Ziel.Name = "edLANTAZO_Ziel";
			this.edLANTAZO_Ziel.Size = new System.Drawing.Size(480, 20);
			this.edLANTAZO_Ziel.TabIndex = 50;
			this.edLANTAZO_Ziel.Text = "..\\LANTAZO";
			this.edLANTAZO_Ziel.DragDrop += new System.Windows.Forms.DragEventHandler(this.edLANTAZO_Ziel_DragDrop);
			this.edLANTAZO_Ziel.DragEnter += new System.Windows.Forms.DragEventHandler(this.fileDragEnter);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(18, 243);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(58, 13);
			this.label2.TabIndex = 49;
			this.label2.Text = "LANTAZO - Ziel:";
			// 
			// cbMonateSel
			// 
			this.cbMonateSel.AllowDrop = true;
			this.cbMonateSel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cbMonateSel.FormattingEnabled = true;
			this.cbMonateSel.Location = new System.Drawing.Point(87, 211);
			this.cbMonateSel.Name = "cbMonateSel";
			this.cbMonateSel.Size = new System.Drawing.Size(480, 21);
			this.cbMonateSel.TabIndex = 48;
			this.cbMonateSel.DragDrop += new System.Windows.Forms.DragEventHandler(this.cbMonateSel_DragDrop);
			this.cbMonateSel.DragEnter += new System.Windows.Forms.DragEventHandler(this.fileDragEnter);
			// 
			// butMonateSel
			// 
			this.butMonateSel.AllowDrop = true;
			this.butMonateSel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.butMonateSel.BackColor = System.Drawing.Color.Moccasin;
			this.butMonateSel.Location = new System.Drawing.Point(573, 209);
			this.butMonateSel.Name = "butMonateSel";
			this.butMonateSel.Size = new System.Drawing.Size(76, 23);
			this.butMonateSel.TabIndex = 47;
			this.butMonateSel.Text = "Auswahl";
			this.butMonateSel.UseVisualStyleBackColor = false;
			this.butMonateSel.Click += new System.EventHandler(this.butMonateSel_Click);
			this.butMonateSel.DragDrop += new System.Windows.Forms.DragEventHandler(this.cbMonateSel_DragDrop);
			this.butMonateSel.DragEnter += new System.Windows.Forms.DragEventHandler(this.fileDragEnter);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(18, 214);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(69, 13);
			this.label1.TabIndex = 46;
			this.label1.Text = "LFD-Monate:";
			// 
			// FormMain
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Cornsilk;
			this.ClientSize = new System.Drawing.Size(880, 437);
			this.Controls.Add(this.splitContainer1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FormMain";
			this.Text = "Die - Kassa: LANTAZO-Erstellung";
			this.Load += new System.EventHandler(this.FormMain_Load);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.FormMain_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.fileDragEnter);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		private System.Windows.Forms.ListBox listProtokoll;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.CheckBox chLANTAZO_pruefen;
		private System.Windows.Forms.CheckBox chPLUDetail;
		private System.Windows.Forms.CheckBox chBediener;
		private System.Windows.Forms.CheckBox chSparten;
		private System.Windows.Forms.CheckBox chPLU;
		private System.Windows.Forms.CheckBox chTagSpa;
		private System.Windows.Forms.CheckBox chTagSpaKel;
		private System.Windows.Forms.CheckBox chMonSpa;
		private System.Windows.Forms.CheckBox chMonSpaKel;
		private System.Windows.Forms.CheckBox chPLUMonatlich;
		private System.Windows.Forms.CheckBox chJournalMonatlich;
		private System.Windows.Forms.TextBox edMandant;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.CheckBox chJournal;
		private System.Windows.Forms.CheckBox chExportLANTAZO;
		private System.Windows.Forms.ComboBox cbKassaID;
		private System.Windows.Forms.Button butClrKassa;
		private System.Windows.Forms.Button butSelKassa;
		private System.Windows.Forms.Label lbDieKassa;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label lbKassaID;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label lbLfdPath;
		private System.Windows.Forms.Button butAES;
		private System.Windows.Forms.TextBox edAES;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button butPRG;
		private System.Windows.Forms.TextBox edPRG;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox chCryptoContainer;
		private System.Windows.Forms.Button butStart;
		private System.Windows.Forms.Button butLANTAZO_Ziel;
		private System.Windows.Forms.TextBox edLANTAZO_Ziel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cbMonateSel;
		private System.Windows.Forms.Button butMonateSel;
		private System.Windows.Forms.Label label1;
	}
}
