/*
 * A dialog lets the user pick a font and a charset, browse that font's symbols in the embedded
 * symbol control, and receive the chosen symbol through SymbolSelected. On load the font combo is
 * filled with installed family names, and the font and charset combos push their values into the
 * symbol control. When the control focuses a symbol, its code appears in the text box; typing a
 * code asks the control to select that symbol. Two flags keep those two handlers from triggering
 * each other.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
namespace HtmlEditorControl
{
	public class FormInsertSymbol : MailClient.Common.UI.Forms.BorderlessForm
	{
		private FontFamily fontFamily;
		/// <summary>
		/// True while the focus handler writes the code text, so textCharCode_TextChanged does not
		/// re-select the symbol.
		/// </summary>
		private bool changingCharCodeText;
		/// <summary>
		/// True while a typed code drives selection, so the focus handler does not overwrite the
		/// text being typed.
		/// </summary>
		private bool selectingSymbol;
		private System.ComponentModel.IContainer components;
		internal MailClient.Common.UI.Controls.ComboBoxWithDataGrid ComboSelectFont;
		internal System.Windows.Forms.Label labelFont;
		private MailClient.Common.UI.Controls.OkSaveCancelFlowLayoutPanel flowLayoutPanel2;
		private MailClient.Common.UI.Controls.ControlButton buttonClose;
		private MailClient.Common.UI.Controls.ControlButton buttonInsert;
		private ControlInsertSymbol controlInsertSymbol;
		private MailClient.Common.UI.Controls.TableLayoutPanelEx tableLayoutPanel2;
		private MailClient.Common.UI.Controls.ControlTextBox.ControlTextBox textCharCode;
		internal System.Windows.Forms.Label labelCharCode;
		internal System.Windows.Forms.Label labelCharset;
		internal MailClient.Common.UI.Controls.ComboBoxWithDataGrid comboCharset;
		private MailClient.Common.UI.Controls.FlowLayoutPanelEx flowLayoutPanel1;
		private MailClient.Common.UI.Controls.TableLayoutPanelEx tableLayoutPanel1;

		public FontFamily FontFamily
		{
			get
			{
				return this.fontFamily;
			}
		}

		/// <summary>
		/// Occurs when symbol is selected and confirmed by user
		/// </summary>
		public event EventHandler<SymbolSelectedEventArgs> SymbolSelected;

		/// <summary>
		/// Raises SymbolSelected event
		/// </summary>
		protected virtual void OnSymbolSelected(SymbolSelectedEventArgs e)
		{
			// Copying to a local means a handler removed after the null check is not invoked
			// through a null reference.
			var temp = this.SymbolSelected;
			if(temp != null)
				temp(this, e);
		}

		public FormInsertSymbol()
		{
			this.InitializeComponent();
		}

		public FormInsertSymbol(FontFamily fontFamily)
		{
			this.InitializeComponent();
			this.fontFamily = fontFamily;
		}
		
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The combo is filled before any selection is made; SelectedIndex = 0 in the else
			// branch fires ComboSelectFont_SelectedIndexChanged, which builds the font from the
			// first family name.
			foreach (FontFamily family in FontFamily.Families)
			{
				this.ComboSelectFont.Items.Add(family.Name);
			}
			if(this.fontFamily != null)
			{
				this.ComboSelectFont.Text = this.fontFamily.Name;
				this.controlInsertSymbol.FontFamily = this.fontFamily;
			}
			else
				this.ComboSelectFont.SelectedIndex = 0;
			// Moving from the designer's -1 to 0 fires comboCharset_SelectedIndexChanged, which
			// replaces the designer's ASCII default with Unicode.
			this.comboCharset.SelectedIndex = 0;
		}
		
		private void ComboSelectFont_SelectedIndexChanged(object sender, EventArgs e)
		{
			// A new FontFamily is built from the selected name and shared by the field and the
			// symbol control.
			this.fontFamily = this.controlInsertSymbol.FontFamily = new FontFamily(this.ComboSelectFont.SelectedItem.ToString());
		}

		private void comboCharset_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Index 0 maps to Unicode and 1 to ASCII; any other index, such as -1, leaves the
			// charset unchanged.
			switch(this.comboCharset.SelectedIndex)
			{
				case 0:
					this.controlInsertSymbol.SelectedCharset = ControlInsertSymbol.Charset.Unicode;
					break;
				case 1:
					this.controlInsertSymbol.SelectedCharset = ControlInsertSymbol.Charset.ASCII;
					break;
			}
		}
		
		private void buttonInsert_Click(object sender, EventArgs e)
		{
			if(!string.IsNullOrEmpty(this.controlInsertSymbol.SelectedSymbol))
				this.OnSymbolSelected(new SymbolSelectedEventArgs(this.controlInsertSymbol.SelectedSymbol));
		}

		private void buttonClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void controlInsertSymbol_SymbolSelected(object sender, EventArgs e)
		{
			if(!string.IsNullOrEmpty(this.controlInsertSymbol.SelectedSymbol))
				this.OnSymbolSelected(new SymbolSelectedEventArgs(this.controlInsertSymbol.SelectedSymbol));
		}

		private void controlInsertSymbol_SymbolFocused(object sender, EventArgs e)
		{
			if(this.selectingSymbol)
				return;
			this.changingCharCodeText = true;
			if(!string.IsNullOrEmpty(this.controlInsertSymbol.SelectedSymbol))
			{
				// Unicode codes are shown as at least four uppercase hex digits, e.g. "€" gives
				// 20AC; ConvertToUtf32 joins a surrogate pair into one code point. ASCII codes are
				// decimal, e.g. "A" gives 65, and char.Parse needs a one-character string.
				if(this.controlInsertSymbol.SelectedCharset == ControlInsertSymbol.Charset.Unicode)
					this.textCharCode.Text = string.Format("{0:X4}", char.ConvertToUtf32(controlInsertSymbol.SelectedSymbol, 0));
				else
					this.textCharCode.Text = ((int)char.Parse(this.controlInsertSymbol.SelectedSymbol)).ToString();
			}
			else
				this.textCharCode.Text = "";
			this.changingCharCodeText = false;
		}

		private void textCharCode_TextChanged(object sender, EventArgs e)
		{
			// Empty text is ignored, so clearing the box keeps the current selection.
			if(!this.changingCharCodeText && this.textCharCode.Text.Length > 0)
			{
				this.selectingSymbol = true;
				controlInsertSymbol.SelectSymbol(this.textCharCode.Text);
				this.selectingSymbol = false;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormInsertSymbol));
			this.ComboSelectFont = new MailClient.Common.UI.Controls.ComboBoxWithDataGrid();
			this.labelFont = new System.Windows.Forms.Label();
			this.flowLayoutPanel2 = new MailClient.Common.UI.Controls.OkSaveCancelFlowLayoutPanel();
			this.buttonClose = new MailClient.Common.UI.Controls.ControlButton();
			this.buttonInsert = new MailClient.Common.UI.Controls.ControlButton();
			this.tableLayoutPanel2 = new MailClient.Common.UI.Controls.TableLayoutPanelEx();
			this.textCharCode = new MailClient.Common.UI.Controls.ControlTextBox.ControlTextBox();
			this.labelCharCode = new System.Windows.Forms.Label();
			this.labelCharset = new System.Windows.Forms.Label();
			this.comboCharset = new MailClient.Common.UI.Controls.ComboBoxWithDataGrid();
			this.flowLayoutPanel1 = new MailClient.Common.UI.Controls.FlowLayoutPanelEx();
			this.controlInsertSymbol = new ControlInsertSymbol();
			this.tableLayoutPanel1 = new MailClient.Common.UI.Controls.TableLayoutPanelEx();
			this.flowLayoutPanel2.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ComboSelectFont
			// 
			resources.ApplyResources(this.ComboSelectFont, "ComboSelectFont");
			this.ComboSelectFont.Name = "ComboSelectFont";
			this.ComboSelectFont.UseLetterLookup = true;
			this.ComboSelectFont.SelectedIndexChanged += new System.EventHandler(this.ComboSelectFont_SelectedIndexChanged);
			// 
			// labelFont
			// 
			resources.ApplyResources(this.labelFont, "labelFont");
			this.labelFont.Name = "labelFont";
			// 
			// flowLayoutPanel2
			// 
			resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
			this.flowLayoutPanel2.Controls.Add(this.buttonClose);
			this.flowLayoutPanel2.Controls.Add(this.buttonInsert);
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			// 
			// buttonClose
			// 
			resources.ApplyResources(this.buttonClose, "buttonClose");
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// buttonInsert
			// 
			resources.ApplyResources(this.buttonInsert, "buttonInsert");
			this.buttonInsert.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonInsert.Name = "buttonInsert";
			this.buttonInsert.Click += new System.EventHandler(this.buttonInsert_Click);
			// 
			// tableLayoutPanel2
			// 
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add(this.textCharCode, 2, 0);
			this.tableLayoutPanel2.Controls.Add(this.labelCharCode, 1, 0);
			this.tableLayoutPanel2.Controls.Add(this.labelCharset, 4, 0);
			this.tableLayoutPanel2.Controls.Add(this.comboCharset, 5, 0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			// 
			// textCharCode
			// 
			resources.ApplyResources(this.textCharCode, "textCharCode");
			this.textCharCode.Name = "textCharCode";
			this.textCharCode.TextChanged += new System.EventHandler<MailClient.Common.UI.Controls.ControlTextBox.TextChangedEventArgs>(this.textCharCode_TextChanged);
			// 
			// labelCharCode
			// 
			resources.ApplyResources(this.labelCharCode, "labelCharCode");
			this.labelCharCode.Name = "labelCharCode";
			// 
			// labelCharset
			// 
			resources.ApplyResources(this.labelCharset, "labelCharset");
			this.labelCharset.Name = "labelCharset";
			// 
			// comboCharset
			// 
			resources.ApplyResources(this.comboCharset, "comboCharset");
			this.comboCharset.Items.Add(resources.GetString("comboCharset.Items"));
			this.comboCharset.Items.Add(resources.GetString("comboCharset.Items1"));
			this.comboCharset.Name = "comboCharset";
			this.comboCharset.SelectedIndex = -1;
			this.comboCharset.SelectedIndexChanged += new System.EventHandler(this.comboCharset_SelectedIndexChanged);
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Controls.Add(this.labelFont);
			this.flowLayoutPanel1.Controls.Add(this.ComboSelectFont);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// controlInsertSymbol
			// 
			this.controlInsertSymbol.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.controlInsertSymbol.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.controlInsertSymbol, "controlInsertSymbol");
			this.controlInsertSymbol.Name = "controlInsertSymbol";
			this.controlInsertSymbol.SelectedCharset = ControlInsertSymbol.Charset.ASCII;
			this.controlInsertSymbol.SymbolSelected += new System.EventHandler(this.controlInsertSymbol_SymbolSelected);
			this.controlInsertSymbol.SymbolFocused += new System.EventHandler(this.controlInsertSymbol_SymbolFocused);
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.controlInsertSymbol, 0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// FormInsertSymbol
			// 
			this.AcceptButton = this.buttonInsert;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.buttonClose;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.flowLayoutPanel1);
			this.Controls.Add(this.tableLayoutPanel2);
			this.Controls.Add(this.flowLayoutPanel2);
			this.IconLight = ((System.Drawing.Icon)(resources.GetObject("$this.IconLight")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormInsertSymbol";
			this.flowLayoutPanel2.ResumeLayout(false);
			this.flowLayoutPanel2.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Carries the chosen symbol string to SymbolSelected subscribers.
		/// </summary>
		public class SymbolSelectedEventArgs : EventArgs
		{
			private readonly string selectedSymbol;
			public string SelectedSymbol { get { return this.selectedSymbol; } }

			public SymbolSelectedEventArgs(string symbol)
			{
				this.selectedSymbol = symbol;
			}
		}
	}
}
