/*
 * Turns month files (*.lfd) from a cash register folder into LANTAZO and related exports. Settings
 * live in Globals.iniVar: the constructor reads them, most user choices write them back through
 * SaveIni, and FormMain_Load restores the month folder, AES text, certificate and register folder
 * from them. Choosing a register folder, by button or by drop, runs FillDieKassa. It takes the AES
 * key from the first usable *.key file and the certificate from the matching .prg, then fills the
 * month and Kassa ID lists through setLfdFiles. butStart_Click packs the checkboxes into
 * ExportFlags and starts ExportLANTAZO_Thread, whose Progress events reach OnExportProgress; on
 * the final event that handler may check the LANTAZO file and saves the protocol list to the
 * target folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using Kassa;




namespace BrineVan
{
	using LANTAZO = Kassa.LANTAZO;
	public partial class FormMain : Form
	{
		/// <summary>
		/// Entry shown in the Kassa ID list for month files whose names have fewer than four
		/// underscore-separated parts; butStart_Click turns it back into an empty Kassa ID.
		/// </summary>
		private const string strOhneSignatur = "ohne Signatur";

		public FormMain()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			// ReadIni runs after InitializeComponent and before Load fires, so FormMain_Load can
			// fill the controls from the restored settings.
			Globals.ReadIni();

		}
		/// <summary>
		/// Restores the last session in order: month folder, target folder, AES text, certificate,
		/// then register folder. When setLfdFiles gets through it clears LANTAZOPath, so
		/// setLantazoPath rebuilds the target as an Export folder beside the month folder.
		/// FillDieKassa runs last and overwrites the AES text and the target when it finds a key
		/// file.
		/// </summary>
		void FormMain_Load(object sender,EventArgs e)
		{
			if (!string.IsNullOrEmpty(Globals.iniVar.LfdPath))
			{
				lbLfdPath.Text = "Pfad: "+ Globals.iniVar.LfdPath;
				setLfdFiles ( new string[] { Globals.iniVar.LfdPath }, true );
				setLantazoPath( Globals.iniVar.LfdPath );
			}
			edAES.Text = Globals.iniVar.base64Pass;
			if (!string.IsNullOrEmpty(Globals.iniVar.CertFile))
			{
				string tmp;
				// Only the side effects are wanted here: ImportSignatur fills edPRG and CertFile,
				// and the returned certificate and serial are dropped.
				ImportSignatur ( new string[] { Globals.iniVar.CertFile }, out tmp);
			}
			if (!string.IsNullOrEmpty(Globals.iniVar.KassaPath))
			{
				FillDieKassa(Globals.iniVar.KassaPath);
			}
		}
		
		/// <summary>
		/// Shared DragEnter handler for every drop target. It accepts only file drops, as a copy;
		/// the DragDrop handlers still check the format again.
		/// </summary>
		void fileDragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop)) // Check if the Data that is being dragged in, is a file
			    e.Effect = DragDropEffects.Copy; // Allow it to be copied
			else
			    e.Effect = DragDropEffects.None; // Do not allow anything else
		}
		/// <summary>
		/// Forgets the register folder in the settings only; the lists, AES text and paths it
		/// filled stay as they are.
		/// </summary>
		void butClrKassa_Click(object sender, EventArgs e)
		{
			lbDieKassa.Text = "Die-KASSA: ";
			Globals.iniVar.KassaPath = "";
			Globals.SaveIni();
		}
		/// <summary>
		/// Loads everything from one register folder: AES key, Kassa ID and certificate from the
		/// key files, then the month list and the target folder. The settings are saved at the end.
		/// </summary>
		void FillDieKassa(string strKassaDir)
		{
			string strKassID="";
			string strPRG = "";
			
			listProtokoll.Items.Clear();
			// A missing folder returns with the protocol cleared and the stored paths unchanged.
			if ( !Directory.Exists(strKassaDir) ) return;
			
			Globals.iniVar.KassaPath = strKassaDir;
			
			lbDieKassa.Text = "Die-KASSA: "+strKassaDir;		
			
			// Only the top folder is searched for keys; month files further down are searched in
			// all subfolders.
			var files = Directory.EnumerateFiles(strKassaDir, "*.key", SearchOption.TopDirectoryOnly).ToList();
			if ( files?.Count>0 )
			{
				listProtokoll.Items.Add(string.Format("{0} *.key Datei(en) gefunden", files.Count()));
				// bFirst stays true until a key file actually yields a key. A .key file that
				// AES_fromKey cannot read is listed and the next one is tried; later files are
				// only listed.
				bool bFirst = true;
				foreach (var file in files)
				{
					listProtokoll.Items.Add(Path.GetFileName(file));
					if (bFirst)
					{
						var AES = AES_fromKey(file);
						if (!string.IsNullOrEmpty(AES))
						{
							bFirst = false;
							edAES.Text = AES;
							Globals.iniVar.base64Pass = AES;
							strKassID = Path.GetFileNameWithoutExtension(file);
							// The certificate file is expected beside the key file with the same
							// base name, e.g. D:\K\0815.key gives Kassa ID 0815 and D:\K\0815.prg.
							strPRG = Path.ChangeExtension(file, ".prg");
							listProtokoll.Items.Add(strKassID+".key Datei verwendet");
						}
					}
				}
			}else{
				listProtokoll.Items.Add("Keine *.key Datei gefunden");
			}
			// strPRG is set only when a key file was used. It is cleared when the .prg is missing,
			// so the steps below do not build paths from it.
			if (!string.IsNullOrEmpty(strPRG))
			{
				if ( File.Exists(strPRG) )
				{
					listProtokoll.Items.Add("Suche Signatur "+strKassID+".prg");
					string tmp;
					var cert = ImportSignatur ( new string[] { strPRG }, out tmp );
					if ( cert==null )
					{
						listProtokoll.Items.Add("Kein certifikat gefunden");
					}
				}else{
					listProtokoll.Items.Add(strKassID+".prg nicht gefunden");
					strPRG = "";
				}
			}
			files = null;
			files = Directory.EnumerateFiles(strKassaDir, "*.lfd", SearchOption.AllDirectories).ToList();
			string exportPath = "";
			if ( files == null || files.Count == 0   )
			{
				// With no month files anywhere below, the month folder is assumed to be an LFD
				// subfolder beside the .prg. setLfdFiles skips it if it does not exist.
				if ( strPRG!="" )
				{
					exportPath = Path.Combine ( Path.GetDirectoryName(strPRG), "LFD" );
				}					
			}else{
				if ( files?.Count()>0 ) exportPath = Path.GetDirectoryName(files[0]);
			}			
			// bDirOnly is true, so only a folder is accepted; an empty exportPath makes
			// setLfdFiles clear the month list and return.
			setLfdFiles(new string[] { exportPath }, true);
			listProtokoll.Items.Add(exportPath);
			// Picks the first non-empty of the .prg path, the month folder and the register
			// folder, and puts Export in its parent. E.g. C:\K\0815.prg gives C:\K\Export,
			// C:\K\sub\LFD gives C:\K\sub\Export, and a bare C:\K gives C:\Export.
			edLANTAZO_Ziel.Text = Path.Combine(Path.GetDirectoryName(!string.IsNullOrEmpty(strPRG)?strPRG:!string.IsNullOrEmpty(exportPath)?exportPath:strKassaDir),"Export");
			// Stored after setLfdFiles has cleared LANTAZOPath, so this folder is the one SaveIni
			// writes.
			Globals.iniVar.LANTAZOPath = edLANTAZO_Ziel.Text;
			Globals.SaveIni();
		}
		/// <summary>
		/// The folder dialog opens at the last register folder; FillDieKassa runs only when it
		/// returns true.
		/// </summary>
		void butSelKassa_Click(object sender, EventArgs e)
		{
			SelectFolder sel = new SelectFolder();
			sel.Title = "Die-Kassa Verzeichnis";
			sel.InitialDirectory = Globals.iniVar.KassaPath;
			if ( sel.Show(this.Handle)==true) FillDieKassa ( sel.FileName );			
		}
		
		/// <summary>
		/// A drop on the form, the protocol list or the right panel loads a register folder. Only
		/// the first dropped item is used, and it must be a directory.
		/// </summary>
		void FormMain_DragDrop(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;

			String[] files = (String[]) e.Data.GetData(DataFormats.FileDrop);
			if ( files.Length == 0 ) return;
			FileAttributes attr = File.GetAttributes( files[0] );
			if (!attr.HasFlag(FileAttributes.Directory ))return;
			FillDieKassa ( files[0] );	
		}
		/// <summary>
		/// Fills the target text box. A stored LANTAZOPath wins; otherwise, given a path, the
		/// target becomes an Export folder beside it (C:\K\LFD gives C:\K\Export); with neither,
		/// the relative name Export is shown. A derived path is put in the settings but not saved
		/// here.
		/// </summary>
		void setLantazoPath( string path)
		{
			if ( string.IsNullOrEmpty(Globals.iniVar.LANTAZOPath) && !string.IsNullOrEmpty( path ) )
			{
				Globals.iniVar.LANTAZOPath = Path.GetDirectoryName(path);
				Globals.iniVar.LANTAZOPath = Path.Combine ( Globals.iniVar.LANTAZOPath, "Export");
			}		
			if (!string.IsNullOrEmpty(Globals.iniVar.LANTAZOPath))
			{
				edLANTAZO_Ziel.Text = Globals.iniVar.LANTAZOPath;
			}else{
				edLANTAZO_Ziel.Text = "Export";
			}
		}
		/// <summary>
		/// Only the text box changes here: LANTAZOPath and the ini file are not updated, and
		/// butStart_Click reads the text box directly.
		/// </summary>
		void butLANTAZO_Ziel_Click(object sender, EventArgs e)
		{
			var sel = new SelectFolder();
			sel.InitialDirectory = edLANTAZO_Ziel.Text.Trim();
			sel.Title = "LANTAZO Zielverzeichnis";
			if ( sel.Show(this.Handle)==true) edLANTAZO_Ziel.Text = sel.FileName;
		}
		/// <summary>
		/// Unlike the folder button, a dropped directory is stored in LANTAZOPath and saved at
		/// once.
		/// </summary>
		void edLANTAZO_Ziel_DragDrop(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;

			String[] files = (String[]) e.Data.GetData(DataFormats.FileDrop);
			if ( files.Length == 0 ) return;
			FileAttributes attr = File.GetAttributes( files[0] );
			if (!attr.HasFlag(FileAttributes.Directory ))return;
			Globals.iniVar.LANTAZOPath = files[0];
			edLANTAZO_Ziel.Text = Globals.iniVar.LANTAZOPath;
			Globals.SaveIni();

		}
		/// <summary>
		/// Fills the month list and the Kassa ID list, either from one folder (its top-level *.lfd
		/// files) or from chosen files, and records their folder as LfdPath. With bDirOnly, a
		/// single file in files[0] is refused. Names are split on '_': the third part becomes the
		/// Mandant and the fourth, if present, a Kassa ID. StammName and KassaID, when given, keep
		/// only files whose third or fourth part matches.
		/// </summary>
		void setLfdFiles ( string[] files, bool bDirOnly, string StammName = null, string KassaID = null)
		{
			cbMonateSel.Items.Clear();
			if (files == null || files.Length==0 || string.IsNullOrEmpty(files[0])) return;
			// A folder that is not there, such as the LFD folder assumed beside the .prg, holds no
			// month files.
			if (!File.Exists(files[0]) && !Directory.Exists(files[0])) return;
			FileAttributes attr = File.GetAttributes( files[0] );
			if (attr.HasFlag(FileAttributes.Directory ))
			{
				// In folder mode files is replaced by the *.lfd files found, so the loop below
				// treats both modes alike. An empty folder leaves LfdPath as it was and ends with
				// empty lists.
				var lfd_path_files = Directory.EnumerateFiles(files[0], "*.lfd").ToArray();
				if ( lfd_path_files.Length>0 ) Globals.iniVar.LfdPath = Path.GetDirectoryName(lfd_path_files[0]);
				files = lfd_path_files;
			}else{
				if (bDirOnly) return;
				// LfdPath comes from the first file only; butStart_Click later rebuilds full paths
				// as LfdPath plus the listed file name.
				Globals.iniVar.LfdPath = Path.GetDirectoryName(files[0]);
			}
			lbLfdPath.Text = "Pfad: " + Globals.iniVar.LfdPath;
			var names = new List<string>();
			cbKassaID.Items.Clear();
			foreach ( var file in files)
			{
				// Example: A_B_M1_K7.lfd splits into four parts, so M1 becomes the Mandant and K7
				// is listed as a Kassa ID. A_B_M1.lfd has three parts and goes under
				// strOhneSignatur.
				var FName = Path.GetFileNameWithoutExtension ( file ).Split ( '_' );
				if ( !string.IsNullOrEmpty(StammName) && FName[2]!=StammName ) continue;
				if ( FName.Count() < 4 )
				{
					// The no-signature entry is added once and kept first in both lists; real IDs
					// are appended in the order they are met.
					if (!names.Exists(s=>s==strOhneSignatur))
					{
						names.Insert ( 0, strOhneSignatur );
						cbKassaID.Items.Insert(0, strOhneSignatur);
						edMandant.Text = FName[2];
					}
					cbMonateSel.Items.Add(Path.GetFileName(file));
					continue;
				}
				if ( !string.IsNullOrEmpty(KassaID) && FName[3]!=KassaID ) continue;
				if (!names.Exists(s=>s==FName[3]))
				{
					names.Add ( FName[3] );
					cbKassaID.Items.Add(FName[3]);
					edMandant.Text = FName[2];
				}
				cbMonateSel.Items.Add(Path.GetFileName(file));
			}
			if ( cbMonateSel.Items.Count > 0 ) cbMonateSel.SelectedIndex = 0;
			// Selects the last entry: the last Kassa ID found, or the no-signature entry when it
			// is alone. An empty list gives index -1, so nothing is selected.
			cbKassaID.SelectedIndex = cbKassaID.Items.Count-1;
			// Clearing LANTAZOPath here lets setLantazoPath derive the export folder afresh from the new
			// LFD path.
			Globals.iniVar.LANTAZOPath = "";
		}
		
		/// <summary>
		/// A drop may be a folder or files (bDirOnly is false). The target is then derived afresh
		/// beside LfdPath.
		/// </summary>
		void cbMonateSel_DragDrop(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;

			String[] files = (String[]) e.Data.GetData(DataFormats.FileDrop);
			if ( files.Length == 0 ) return;
			setLfdFiles(files, false);
			setLantazoPath( Globals.iniVar.LfdPath );
			Globals.SaveIni();
		}
		
		/// <summary>
		/// Several month files can be chosen. LANTAZOPath is cleared again here so setLantazoPath
		/// rebuilds the target beside LfdPath.
		/// </summary>
		void butMonateSel_Click(object sender, EventArgs e)
		{
			OpenFileDialog fileDlg = new OpenFileDialog();
			fileDlg.Title = "Laufende Daten auswahl";
			fileDlg.AddExtension = true;
			fileDlg.CheckFileExists = true;
			fileDlg.DereferenceLinks = true;
			fileDlg.Filter = "Laufende Daten|*.lfd|Alle|*.*";
			fileDlg.InitialDirectory = Globals.iniVar.LfdPath;
			fileDlg.Multiselect = true;
			if ( fileDlg.ShowDialog(this) == DialogResult.OK )
			{
				setLfdFiles ( fileDlg.FileNames, false);
				Globals.iniVar.LANTAZOPath = "";
				setLantazoPath( Globals.iniVar.LfdPath );
				Globals.SaveIni();
			}
		}

		/// <summary>
		/// Returns the AES key as text, chosen by lower-cased extension (.json, .xml or .key). It
		/// returns null for a missing file, any other extension, or no key found. JSON and XML are
		/// read line by line, not parsed, so the key must sit on the same line as its name or tag.
		/// </summary>
		string AES_fromKey(string strKeyFile)
		{
			if (!File.Exists(strKeyFile)) return null;
			
			string strExt = Path.GetExtension(strKeyFile).ToLower();
			if (strExt==".json" )
			{
				foreach (var s in File.ReadAllLines(strKeyFile))
				{
					if (s.Contains("base64AESKey" ) )
					{
						int pos = s.IndexOf(':' );
						if (pos < 0 || pos>= s.Length) return null;
						// Example: the line "base64AESKey": "abc=", keeps the text after the first
						// colon; quotes and commas become spaces and are trimmed away, leaving
						// abc=.
						return s.Substring( pos+1 ).Replace('"', ' ').Replace(',',' ').Trim();
					}
				}
			}
			if (strExt==".xml" )
			{
				foreach ( var s in File.ReadAllLines(strKeyFile))
				{
					if ( s.Contains("<benutzerschluessel>") )
					{
						// Takes the text between the first '>' on the line and the next '<', e.g.
						// <benutzerschluessel>XYZ</benutzerschluessel> gives XYZ.
						int p1 = s.IndexOf('>');
						int p2 = s.IndexOf('<',p1+1);
						return s.Substring(p1+1, p2-p1-1 ) ;
					}
				}
			}
			
			// The password field from SESAMKey is right-padded with '0' to 32 characters before
			// Base64Encode. A 20-character value gets 12 zeros; a longer one is not cut.
			if ( strExt == ".key" )
			{
				var key = new SESAMKEY.SESAMKey();
				key.Load ( strKeyFile );
				if ( key.m_szKennwort1 == null ) return null;
				return helper.Base64Encode ( key.m_szKennwort1.PadRight(32, '0') );
			}
			return null;
		}

		
		/// <summary>
		/// The dialog starts in the parent of LfdPath. A file that yields no key leaves the text
		/// box and the settings untouched.
		/// </summary>
		void butAES_Click(object sender, EventArgs e)
		{
			OpenFileDialog fileDlg = new OpenFileDialog();
			fileDlg.Title = "AES Key Auswahl";
			fileDlg.AddExtension = true;
			fileDlg.CheckFileExists = true;
			fileDlg.DereferenceLinks = true;
			fileDlg.Filter = "Key Datei|*.key|Kassa registrierung|*.xml|CryptMaterial|*.json|Alle|*.*";
			fileDlg.InitialDirectory = Path.GetDirectoryName(Globals.iniVar.LfdPath);
			if ( fileDlg.ShowDialog(this) == DialogResult.OK )
			{		
				var tmp = AES_fromKey( fileDlg.FileName );
				if (string.IsNullOrEmpty(tmp)) return;
				edAES.Text = tmp;
				Globals.iniVar.base64Pass = tmp;
				Globals.SaveIni();
			}
		
		}
		
		/// <summary>
		/// Same as butAES_Click for a dropped file: only the first file is tried.
		/// </summary>
		void edAES_DragDrop(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;

			String[] files = (String[]) e.Data.GetData(DataFormats.FileDrop);
			if ( files.Length == 0 ) return;
			string AES = AES_fromKey (files[0]);
			if (string.IsNullOrEmpty(AES) ) return;
			edAES.Text = AES;
			Globals.iniVar.base64Pass = AES;
			Globals.SaveIni();
		}
		
		
		/// <summary>
		/// Returns the first signing certificate found in the given files, its serial in strSerial,
		/// and points edPRG and CertFile at the source file. .txt files are scanned for a serial
		/// line and a Base64 block between the BEGIN and END markers; in .prg files the first entry
		/// that exists and is enabled wins. A missing or empty path ends the search with null. The
		/// extension checks are case-sensitive, so .TXT or .PRG match neither branch.
		/// </summary>
		X509Certificate2 ImportSignatur( string[] files, out string strSerial )
		{
			strSerial = "";
			if (files==null) return null;
			
			const string szSerialPre = "Zertifikatsseriennummer (hex): 0x";
			const string szBeginPre = "-----BEGIN CERTIFICATE-----";
			const string szEndePre = "-----END CERTIFICATE-----";
			foreach (var file in files)
			{
				if ( file.Length == 0) return null;
				if (string.IsNullOrEmpty(file)) return null;
				if (!File.Exists (file)) return null;

				string signatur = "";
				if ( Path.GetExtension(file) == ".txt" )
				{
					var lines = File.ReadAllLines(file);
					if ( lines.Length==0) return null;

					for ( int pos = 0; pos < lines.Length; pos++)
					{
						var ln = lines[pos];
						// Keeps everything after the prefix's length. When the prefix starts the
						// line, a following 1A2B gives the serial 1A2B.
						if ( ln.Contains(szSerialPre)) strSerial = ln.Substring(szSerialPre.Length);
						if ( ln.Contains(szBeginPre))
						{
							// Lines after BEGIN are joined with no separators up to END, giving
							// one Base64 string. Without an END line, the rest of the file is
							// joined.
							pos++;
							for ( ; pos < lines.Length; pos++)
							{
								ln = lines[pos];
								if ( ln.Contains(szEndePre)) break;
								signatur +=ln;
							}
						}
					}
					// A text file that lacks either the serial or the certificate block is
					// skipped, and the next file is tried.
					if (strSerial.Length==0 || signatur.Length==0 ) continue;
					
					// Invalid Base64 makes Convert.FromBase64String throw a FormatException, which
					// is not caught here.
					var RawData = Convert.FromBase64String(signatur);
					if (RawData!=null && RawData.Length>0)
					{
						Globals.iniVar.CertFile = file;
						edPRG.Text = file;
						return new X509Certificate2(RawData);
					}
				}
				// CertFile and edPRG are set before loading, so they point at this file even when
				// it holds no usable certificate.
				if ( Path.GetExtension(file) == ".prg" )
				{
					X509Certificate2 cert=null;
					Globals.iniVar.CertFile = file;
					edPRG.Text = file;
					var stamm = new FileStamm{Prog = new Dictionary<string, ProgListElement>(), FileName = file };
					stamm.Load("Signatur");
					var progListElement = stamm.getProgListElement("Signatur");
					if (progListElement!=null)
					{
						listProtokoll.Items.Add(string.Format("{0} Zertifikate", progListElement.Daten.Count()));
						for ( int i = 0; i < progListElement.Daten.Count(); i++)
						{
							var ssi = progListElement.Daten[i] as StammSignatur;
							listProtokoll.Items.Add("   " + ssi.strSerial);
							// Every serial is logged, but only the first entry that exists and is
							// enabled is kept. The result is null when none qualifies, and the
							// remaining files are not tried.
							if (ssi.Exist && ssi.Enable && cert==null)
							{
								strSerial = ssi.strSerial;
								Globals.iniVar.CertFile = file;
								edPRG.Text = file;
								cert = ssi.Cert;
							}
						}
						return cert;
					}
					// A .prg without a Signatur entry is logged, and the loop goes on to the next
					// file.
					listProtokoll.Items.Add("Unbekannt: "+Path.GetFileName(edPRG.Text));
				}
			}
			return null;
		}
		/// <summary>
		/// The dialog starts at Globals.ActualStammPath. The result is not kept, since
		/// ImportSignatur records the file in edPRG and CertFile itself.
		/// </summary>
		void CertImport_Click(object sender, EventArgs e)
		{
			OpenFileDialog fileDlg = new OpenFileDialog();
			fileDlg.Title = "Zertifikat Wahl";
			fileDlg.AddExtension = true;
			fileDlg.CheckFileExists = true;
			fileDlg.DereferenceLinks = true;
			fileDlg.Filter = "Programmierung|*.prg|A-Trust Datei|*.txt|Alle|*.*";
			fileDlg.InitialDirectory = Globals.ActualStammPath;
			fileDlg.Multiselect = true;
			if ( fileDlg.ShowDialog(this) != DialogResult.OK ) return;
			var files = fileDlg.FileNames;
			string tmp;
			ImportSignatur ( files, out tmp );
		}
		/// <summary>
		/// Dropped files go straight to ImportSignatur, which scans them in order and stops at the
		/// first certificate.
		/// </summary>
		void CertImport_DragDrop(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;

			String[] files = (String[]) e.Data.GetData(DataFormats.FileDrop);
			string tmp;
			ImportSignatur ( files, out tmp );
		}
		/// <summary>
		/// Runs on the UI thread: an event from another thread is re-sent through Invoke, which
		/// blocks the export thread until the handler has finished. This keeps the list entries in
		/// event order.
		/// </summary>
		void OnExportProgress(object sender, ExportEventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new Action<object,ExportEventArgs>(OnExportProgress), new[] { sender, e });
				return;
			}
			listProtokoll.Items.Add(e.strMeldung);
			listProtokoll.SelectedIndex = listProtokoll.Items.Count - 1;
			// Only the final event runs the LANTAZO check and writes the protocol file, so the check's
			// results are included in it.
			if (!e.bFertig ) return;
			
			if (chLANTAZO_pruefen.Checked) LANTAZO_pruefen();
			
			// The time uses dots instead of colons, which Windows file names do not allow.
			var logFile = string.Format("{0:yyyy-MM-dd HH.mm.ss} Export Protokoll.txt", DateTime.Now);
			var logFileFullPath = Path.Combine(edLANTAZO_Ziel.Text, logFile);
			listProtokoll.Items.Add("Schreibe: " + logFile);
			var listOut = new List<string>();
			// The list is copied as it stands, including the "Schreibe" line just added. The
			// message added after the file is written is not in it.
			foreach (var item in listProtokoll.Items)
			{
				listOut.Add(item as string);
			}
			// The target folder is created if needed. An empty target text leaves no directory
			// part, and no file is written.
			var path = Path.GetDirectoryName(logFileFullPath);
			if (!string.IsNullOrEmpty(path))
			{
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
				File.WriteAllLines(logFileFullPath, listOut.ToArray());
			}
			listProtokoll.Items.Add(e.strMeldung);
		}
		
		
		/// <summary>
		/// Reads the written LANTAZO JSON and checks it record by record: the chain to the previous
		/// record, gaps in receipt numbers, the Kassa ID, dates going backwards, and the running
		/// turnover counter. Each problem adds a protocol line and the loop goes on.
		/// </summary>
		void LANTAZO_pruefen()
		{
			listProtokoll.Items.Add("LANTAZO Prüfung:");
			
			// The file is looked for in a LANTAZO subfolder of the target folder.
			string LantazoDir = Path.Combine(edLANTAZO_Ziel.Text, "LANTAZO");
			string strLANTAZO_File="";
			
			var KassaID = cbKassaID.SelectedItem?.ToString() ?? "";
			
			// The expected file is "<KassaID>_LANTAZO_<Mandant>.json", leaving out each part and its
			// underscore when empty.
			strLANTAZO_File = (KassaID.Length>0?(KassaID+"_"):"")+"LANTAZO"+(edMandant.Text.Length>0?("_"+edMandant.Text):"")+ ".json";
			strLANTAZO_File = Path.Combine( LantazoDir, strLANTAZO_File );
			if ( !File.Exists(strLANTAZO_File))
			{
				listProtokoll.Items.Add("    Die Datei: "+strLANTAZO_File+" ist nicht vorhanden");
				listProtokoll.SelectedIndex = listProtokoll.Items.Count - 1;
				return;
			}
			// The JSON is not parsed. A line break goes after every brace, bracket and comma, and
			// the text is split on the newline characters with empty parts dropped, so each record
			// string ends up on its own line.
			var lantazo = File.ReadAllText ( strLANTAZO_File).Replace("{", "{"+Environment.NewLine).Replace("}", "}"+Environment.NewLine).Replace("[", "["+Environment.NewLine).Replace("]", "]"+Environment.NewLine).Replace(",", ","+Environment.NewLine).Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

			// LastUmsatz = -1 means no baseline counter yet. LastDate starts at DateTime.MinValue,
			// so the first record always passes the date check.
			long LastUmsatz=-1;
			long LastBeleg = 1;
			var LastDate= new DateTime(0);
			// The first record's expected previous signature is derived from the Kassa ID with '_'
			// replaced by '-'. After each record it is derived from that record's line instead.
			string verkettung = LANTAZO.sigNaechsterBeleg(KassaID.Replace('_', '-'));

			var depobj = new LANTAZO( edAES.Text.Trim() );
			listProtokoll.Items.Add(string.Format("    {0} Datensätze", lantazo.Length));
			for ( int i = 0; i<lantazo.Length; i++)
			{
				listProtokoll.SelectedIndex = listProtokoll.Items.Count - 1;
				var line = lantazo[i].Replace(" ", "").Replace(",", "").Replace("\"", "");
				
				// Lines under 30 characters and structural lines are skipped, which drops short
				// keys and values; only long record strings reach splitLANTAZO.
				if ( line.Length<30
				    || line.StartsWith("{")
				    || line.StartsWith("}")
				    || line.StartsWith("[")
				    || line.StartsWith("]") ) continue;
				var words = LANTAZO.splitLANTAZO(line);
				
				// A record must split into exactly three parts; words[1] is the payload that
				// ReadRaw reads.
				if (words.Length!=3)
				{
					listProtokoll.Items.Add(string.Format("    Zeile:{0} ist kein gültiger Datensatz {1} Teile", i+1, words.Length));
					listProtokoll.SelectedIndex = listProtokoll.Items.Count - 1;
					continue;
				}
				var test1 = Encoding.UTF8.GetString(Crypt.base64urldecode(words[2], true));
				if (!depobj.ReadRaw( words[1], true))
				{
					listProtokoll.Items.Add(string.Format("    Zeile:{0} Fehler {1} beim Lesen des Payloads", i+1, depobj.Error));
					listProtokoll.Items.Add("\t      "+words[1]);
					continue;
				}
				
				
				
				long BelegNummer = depobj.BelegNummer;

				// The chain and number checks run only after a baseline counter has been set.
				if ( i>0 && LastUmsatz>=0 )
				{
					// On a chain mismatch the previous line is decoded again. Its counter plus
					// this receipt's sum should equal this counter, e.g. 1000 + 250 against 1250.
					// A mismatch logs both records and the difference; a match logs only this one.
					if ( depobj.sigVorherige != verkettung )
					{
						var words2 = LANTAZO.splitLANTAZO(lantazo[i-1].Replace(" ", "").Replace(",", "").Replace("\"", ""));
						var depobj2 = new LANTAZO( edAES.Text.Trim() );
						depobj2.ReadRaw( words2[1] );
						if ( depobj2.Umsatz+depobj.SumBetrag - depobj.Umsatz != 0 )
						{
							listProtokoll.Items.Add(string.Format("  Zeile:{0} Beleg: {1}, {2} Verkettung Umsatzzähler: {3}" , i, depobj2.BelegNummer, depobj2.strBelegDatum, LANTAZO.Ziff2Komm(depobj2.Umsatz) ));
							listProtokoll.Items.Add(string.Format("  Zeile:{0} Beleg: {1}, {2} Verkettung Umsatzzähler: {3}; Sumbeleg {4} <> {5}" , i+1, BelegNummer, depobj.strBelegDatum, LANTAZO.Ziff2Komm(depobj.Umsatz), LANTAZO.Ziff2Komm(depobj.SumBetrag), LANTAZO.Ziff2Komm(depobj.Umsatz - depobj2.Umsatz) ));
						
						}else{
							listProtokoll.Items.Add(string.Format("  Zeile:{0} Beleg: {1}, {2} Verkettung Umsatzzähler: {3}; Sumbeleg {4}" , i+1, BelegNummer, depobj.strBelegDatum, LANTAZO.Ziff2Komm(depobj.Umsatz), LANTAZO.Ziff2Komm(depobj.SumBetrag) ));
						
						}
						
					}
					// Only gaps are reported: e.g. 41 after 39 expects 40. A repeated or lower
					// number passes.
					if ( LastBeleg+1<BelegNummer ) 
					{
						listProtokoll.Items.Add(string.Format("  Zeile:{0} Beleg: {1}, {2} Belegnummer erwartet: {3}" , i+1, BelegNummer, depobj.strBelegDatum, LastBeleg+1 ));
						
						listProtokoll.SelectedIndex = listProtokoll.Items.Count - 1;
					}
				}
				if (depobj.KassaID != KassaID)
				{
					listProtokoll.Items.Add(string.Format("  Zeile:{0} Beleg: {1}, {2} KassenID: \"{3}\" erwartet: \"{4}\"", i+1, BelegNummer, depobj.strBelegDatum, depobj.KassaID, KassaID ));
					listProtokoll.SelectedIndex = listProtokoll.Items.Count - 1;
				}
				var d = depobj.BelegDatum;
				if ( d < LastDate )
				{
					listProtokoll.Items.Add(string.Format("  Zeile:{0} Beleg: {1}, {2} Belegdatum: \"{3}\" erwartet: > \"{4:yyyy-MM-dd HH:mm:ss}\"", i+1, BelegNummer, depobj.strBelegDatum, depobj.strBelegDatum, LastDate ));
					listProtokoll.SelectedIndex = listProtokoll.Items.Count - 1;
				}
				// The chain, number and date state moves on before the type checks below, so TRA
				// and STO records also advance it.
				verkettung = LANTAZO.sigNaechsterBeleg(line);
				LastBeleg = BelegNummer;
				LastDate = d;
				
				// TRA records take no part in the counter check.
				if ( depobj.arrLANTAZO[10] == "TRA" ) continue;
				if ( depobj.arrLANTAZO[10] == "STO" )
				{
					// STO receipts add their sum to the running total without comparing it to the
					// counter they carry. Before the first baseline there is no total to add to.
					if ( LastUmsatz >= 0 ) LastUmsatz+=depobj.SumBetrag;
					continue;
				}
				// The first record of another type sets the baseline counter without being
				// checked.
				if ( LastUmsatz < 0 )
				{
					LastUmsatz = depobj.Umsatz;
					continue;
				}
				// Example: last counter 1000 plus receipt sum 250 expects counter 1250; anything
				// else is logged. Either way the baseline moves to this record's counter.
				if ( LastUmsatz+depobj.SumBetrag!=depobj.Umsatz)
				{
					listProtokoll.Items.Add(string.Format("  Zeile:{0} Beleg: {1}, {2} Summen: Umsatzzähler: {3} last+Beleg {4} + {5} = {6}" , i+1, BelegNummer, depobj.strBelegDatum, LANTAZO.Ziff2Komm(depobj.Umsatz), LANTAZO.Ziff2Komm(LastUmsatz), LANTAZO.Ziff2Komm(depobj.SumBetrag), LANTAZO.Ziff2Komm(LastUmsatz+depobj.SumBetrag)));
					listProtokoll.SelectedIndex = listProtokoll.Items.Count - 1;
				}
				LastUmsatz = depobj.Umsatz;
			}
			listProtokoll.SelectedIndex = listProtokoll.Items.Count - 1;
		}
		
		/// <summary>
		/// The export thread object is created on the first Start and then reused, so Progress is
		/// subscribed only once.
		/// </summary>
		ExportLANTAZO_Thread exp = null;
		ExportFlags flags;

		/// <summary>
		/// Starts one export at a time. It writes the protocol header and picks the month files
		/// that match the Mandant and Kassa ID. It then collects certificates for the crypto
		/// container, fills ExportFlags from the checkboxes, loads master data from a .prg, sets
		/// the global AES key and starts the thread.
		/// </summary>
		void butStart_Click(object sender, EventArgs e)
		{
			if ( exp == null )
			{
				exp = new ExportLANTAZO_Thread();
				exp.Progress += OnExportProgress;
			}
			if ( exp.IsAktiv() )
			{
				MyMessageBox.Show(this, "Export aktiv");
				return;
			}
			var KassaID = cbKassaID.SelectedItem?.ToString() ?? "";
			// The no-signature entry stands for an empty Kassa ID, both for filtering and for the
			// export.
			if ( KassaID == strOhneSignatur ) KassaID = "";
			listProtokoll.Items.Clear();
			listProtokoll.Items.Add(string.Format("{0:yyyy-MM-dd HH:mm:ss} Finanz-Exporte:", DateTime.Now));
			listProtokoll.Items.Add("    Mandant: "+edMandant.Text );
			listProtokoll.Items.Add("    Kassen ID: "+KassaID );
			if ( cbKassaID.SelectedItem?.ToString() == strOhneSignatur && chExportLANTAZO.Checked)
			{
				listProtokoll.Items.Add("    LANTAZO erstellung nicht möglich (keine KassenID)");
			}
			listProtokoll.Items.Add("");
			listProtokoll.Items.Add("Daten aus:"+Globals.iniVar.LfdPath);
			listProtokoll.Items.Add("Monate zu exportieren:");
			// Example: Mandant M1 and Kassa ID K7 give the suffix M1_K7.lfd, which matches
			// A_B_M1_K7.lfd. With no Kassa ID the suffix is M1.lfd, which matches A_B_M1.lfd.
			var check = edMandant.Text.Trim();
			if ( KassaID.Length>0 ) check += "_"+KassaID;
			check+=".lfd";
			foreach (var item in cbMonateSel.Items)
				if( ((string)item).EndsWith(check)) listProtokoll.Items.Add("        "+(string)item);
			var SrcMonate = new List<string>();
			
			foreach ( var item in cbMonateSel.Items)
				if( ((string)item).EndsWith(check)) SrcMonate.Add(Path.Combine(Globals.iniVar.LfdPath, (string)item));
			
			var listCert = new Dictionary<string,string>();
			if ( chCryptoContainer.Checked )
			{
				listProtokoll.Items.Add("Crypto Container:");
				// A .txt file gives one certificate keyed by its serial, used only when AES text
				// is present. A .prg gives the signatures that FileStamm returns for export. Any
				// other file gives none.
				if ( Path.GetExtension(edPRG.Text) == ".txt" )
				{
					string strSerial;
					var SignCert = ImportSignatur ( new string[] {edPRG.Text}, out strSerial);
					if ( SignCert!=null && edAES.Text.Length>0 ) 
					{
						listCert.Add(strSerial, Convert.ToBase64String(SignCert.GetRawCertData()));
						listProtokoll.Items.Add("    "+strSerial+" Certifikat aus: "+Path.GetFileName(edPRG.Text));
					}
				}else{
					if ( Path.GetExtension(edPRG.Text) == ".prg" )
					{
						var stamm = new FileStamm{Prog = new Dictionary<string, ProgListElement>(), FileName = edPRG.Text};
						stamm.Load("Signatur");
						listCert = stamm.getSignaturenForExport();
						foreach(var ss in listCert)
							listProtokoll.Items.Add("    "+ss.Key);
					}else{
						listProtokoll.Items.Add("kein Certifikat: "+Path.GetFileName(edPRG.Text));
					}
				}
			}
			
			// Fields not tied to a checkbox are fixed here: no subfolders, no single day
			// (EinzelTag is the default DateTime), no monthly LANTAZO file, no mail and no
			// after-export step.
			flags = new ExportFlags(){
				strAES = edAES.Text.Trim(),
				listCert = listCert,
				strDestPath = edLANTAZO_Ziel.Text,
				arrSrcMonate = SrcMonate.ToArray(),
				SubDirs = false,
				EinzelTag = new DateTime(),
				JournalMonatsDatei = chJournalMonatlich.Checked,
				Journal = chJournal.Checked,
				LANTAZOMonatsDatei = false,
				LANTAZO = chExportLANTAZO.Checked,
				LANTAZOCryptoContainer = chCryptoContainer.Checked,
				DetailMonatsDatei = chPLUMonatlich.Checked,
				Detail = chPLUDetail.Checked,
				TagSpa = chTagSpa.Checked,
				TagSpaKel = chTagSpaKel.Checked,
				MonSpa = chMonSpa.Checked,
				MonSpaKel = chMonSpaKel.Checked,
				Bediener = chBediener.Checked,
				Sparten = chSparten.Checked,
				PLU = chPLU.Checked,
				bMail = false,
				bAfterExport = false,
				strAfterExport = "",
				bAfterExportMon = false,
			};
			// Master data is loaded in full (Load with an empty name) only when the certificate
			// came from a .prg; otherwise it is not set here and the gap is only logged.
			if ( Path.GetExtension(Globals.iniVar.CertFile) == ".prg" )
			{
				ExportStammDaten = new FileStamm();
				ExportStammDaten.FileName = Globals.iniVar.CertFile;
				ExportStammDaten.Init();
				ExportStammDaten.Load("");
				exp.StammDaten = ExportStammDaten;
				
			}else{	
				listProtokoll.Items.Add("Keine Kassa Stammdaten vorhanden");
			}
			
			
			
			// The key is decoded with helper.Base64Decode and set on Bon before the thread starts,
			// so it is in place for the export.
			Bon.AES_KEY = helper.Base64Decode( flags.strAES );
			exp.Start(edMandant.Text, KassaID, flags );

		}
		/// <summary>
		/// Master data handed to the export thread; it is replaced on each Start that finds a .prg
		/// certificate file.
		/// </summary>
		private FileStamm ExportStammDaten;
	}
}
