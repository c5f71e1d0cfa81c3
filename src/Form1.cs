/*
 * Builds the main window of a label designer: a left sidebar of settings and tools, a zoomable
 * preview canvas, and menus for saving, loading, language and A4 printing. The design-mode combo
 * picks which of the project's four card lists the canvas shows. Modes 0 to 2 are filled with as
 * many same-size cards as fit a sheet; mode 3 takes cards one at a time. Canvas selection events
 * drive RefreshPropertyPanel, which copies the selected card or element into the side controls
 * under the _isUpdatingUI guard. The change handlers of those controls write values back to the
 * model and repaint, and printing asks the layout engine for positions and draws every card on one
 * A4 page.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using DoorbellLabelPrinter.Controls;
using DoorbellLabelPrinter.Engine;
using DoorbellLabelPrinter.Managers;
using DoorbellLabelPrinter.Models;

namespace DoorbellLabelPrinter
{
    // ==========================================
    // 关联 UI 主窗体程序
    // ==========================================
    public class Form1 : Form
    {
        /// <summary>
        /// Dark-theme palette shared by every control built in SetupUXOptimizedUI and its helper
        /// factories.
        /// </summary>
        private static readonly Color BgDark = Color.FromArgb(30, 30, 30);
        private static readonly Color SidebarDark = Color.FromArgb(40, 40, 42);
        private static readonly Color CardDark = Color.FromArgb(53, 53, 55);
        private static readonly Color AccentBlue = Color.FromArgb(0, 122, 204);
        private static readonly Color AccentGreen = Color.FromArgb(34, 139, 34);
        private static readonly Color TextWhite = Color.FromArgb(230, 230, 230);

        /// <summary>
        /// Card sizes per card type (0, 1, 2), in millimetres to match the print scale in
        /// BtnPrintClick. They feed both the capacity fill in OnConfigChanged and AddCardToMix.
        /// </summary>
        private static float SingleCardWidth = 62f, SingleCardHeight = 13.5f;
        private static float DualCardWidth = 48f, DualCardHeight = 13.5f;
        private static float LargeCardWidth = 86f, LargeCardHeight = 84.5f;
        
        /// <summary>
        /// Holds the four per-mode card lists. SwitchDataPool hands one of them to the canvas, and
        /// LoadProject replaces the whole object.
        /// </summary>
        private ProjectData _currentProject = new ProjectData();
        private InteractiveCanvas _previewCanvas;
        /// <summary>
        /// True while RefreshPropertyPanel or UpdateElementProps set control values in code. The
        /// change handlers return early on it, so syncing the panel never writes back into the
        /// model or recurses.
        /// </summary>
        private bool _isUpdatingUI = false;
        private IContainer components = null;

        /// <summary>
        /// Its SelectedIndex is the design mode (0 LB1x5, 1 LB2x5, 2 LB2, 3 mixed) that every mode
        /// check in this class compares against.
        /// </summary>
        private DarkComboBox cbMode;
        private CheckBox chkTight;
        private CheckBox chkOverlap;
        private FlowLayoutPanel pnlGlobalContent;
        private FlowLayoutPanel pnlMixedTools;
        private FlowLayoutPanel pnlLB2Tools;
        private FlowLayoutPanel pnlCardProperties;
        private FlowLayoutPanel pnlElementProperties;
        /// <summary>
        /// These rows are hidden or shown as whole units: global split and line rows only in mode
        /// 1, and card split and line rows only for card type 1.
        /// </summary>
        private Panel rowGlobalSplit;
        private Panel rowGlobalLine;
        private Panel rowCardSplit;
        private Panel rowCardLine;
        /// <summary>
        /// Groups the two table-only rows so RefreshPropertyPanel can hide them together when the
        /// element is not a TableElement.
        /// </summary>
        private FlowLayoutPanel rowElementTable;
        private DarkComboBox cbGlobalFont;
        private DarkComboBox cbGlobalSplit;
        private DarkComboBox cbGlobalLineStyle;
        private NumericUpDown numGlobalFontSize;
        private NumericUpDown numGlobalLineThick;
        private DarkComboBox cbCardFont;
        private DarkComboBox cbCardSplit;
        private DarkComboBox cbCardLineStyle;
        private NumericUpDown numCardSize;
        private NumericUpDown numCardLineThick;
        private DarkComboBox cbElementFont;
        private DarkComboBox cbElementStyle;
        private DarkComboBox cbAlign;
        private NumericUpDown numElementSize;
        private NumericUpDown numBorderThickness;
        private NumericUpDown numX;
        private NumericUpDown numY;
        private Button btnAddRow;
        private Button btnRemoveRow;
        private Button btnAddCol;
        private Button btnRemoveCol;
        private Label lblCapacityInfo;
        private Label lblZoomInfo;

        private void Form1_Load(object _, EventArgs __) {}
        /// <summary>
        /// Shorthand that translates an English key through I18nManager.
        /// </summary>
        private string T(string eng) => I18nManager.T(eng);

        public Form1()
        {
            // I18nManager and FontManager are set up before the UI because SetupUXOptimizedUI
            // calls T for every caption and reads FontManager.AvailableFonts for the font combos.
            InitializeComponent();
            I18nManager.Initialize();
            FontManager.InitializeFonts();
            this.BackColor = BgDark;

            SetupUXOptimizedUI();
            // Here cbMode has no selection yet (index -1), so this first call falls through to the
            // mixed list.
            SwitchDataPool();
            // Setting the index fires OnConfigChanged through the handler wired in
            // SetupUXOptimizedUI, which points the canvas at the mode 0 list and fills it.
            cbMode.SelectedIndex = 0;
        }

        private void SetupUXOptimizedUI()
        {
            // These values replace the size and title set in InitializeComponent.
            this.Size = new Size(1400, 950);
            this.Text = T("821 Label Design Tool");
            this.StartPosition = FormStartPosition.CenterScreen;

            MenuStrip ms = new MenuStrip { BackColor = SidebarDark, ForeColor = TextWhite };
            ToolStripMenuItem fileMenu = new ToolStripMenuItem(T("File (&F)"));
            fileMenu.DropDownItems.Add(new ToolStripMenuItem(T("Save Design (.lbl)"), null, (_, __) => SaveProject()));
            fileMenu.DropDownItems.Add(new ToolStripMenuItem(T("Load Design (.lbl)"), null, (_, __) => LoadProject()));
            ms.Items.Add(fileMenu);

            ToolStripMenuItem langMenu = new ToolStripMenuItem(T("Language (&L)"));
            foreach (var lang in I18nManager.AvailableLangs)
            {
                var item = new ToolStripMenuItem(lang);
                if (lang == I18nManager.CurrentLanguage) item.Checked = true;
                // Captions go through T only while the form is being built. Loading the new
                // language and restarting the application is how the new text appears.
                item.Click += (_, __) => {
                    I18nManager.LoadLanguage(lang);
                    Application.Restart();
                };
                langMenu.DropDownItems.Add(item);
            }
            ms.Items.Add(langMenu);
            this.MainMenuStrip = ms;
            this.Controls.Add(ms);

            // 左侧核心导航容器面板
            Panel sidebar = new Panel { Dock = DockStyle.Left, Width = 280, BackColor = SidebarDark };
            this.Controls.Add(sidebar);

            Panel bottomPanel = new Panel { Dock = DockStyle.Bottom, Height = 120, Padding = new Padding(15) };
            lblCapacityInfo = new Label { Dock = DockStyle.Top, Height = 40, ForeColor = Color.LightSkyBlue, Font = new Font("Segoe UI", 9, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter };
            var btnPrint = CreateButton(T("Print A4 Page"), 250, AccentGreen);
            btnPrint.Dock = DockStyle.Bottom; btnPrint.Height = 50;
            btnPrint.Font = new Font("Segoe UI", 12, FontStyle.Bold);
            btnPrint.Click += BtnPrintClick;
            bottomPanel.Controls.Add(lblCapacityInfo); bottomPanel.Controls.Add(btnPrint);
            sidebar.Controls.Add(bottomPanel);

            FlowLayoutPanel panelControls = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown,
                AutoScroll = true, WrapContents = false, Padding = new Padding(8)
            };
            sidebar.Controls.Add(panelControls);

            // 选配
            var gbSettings = CreateSmartCard(panelControls, T("Base Settings"));
            // The combo's item order defines the mode numbers 0 to 3 used by SwitchDataPool,
            // OnConfigChanged and the delete and print code.
            gbSettings.Controls.Add(CreateRow(T("Design Mode:"), new Control[] { cbMode = CreateCombo(new string[] { T("LB1x5 Nameplate"), T("LB2x5 Nameplate"), T("LB2 Label"), T("Mixed Label Design") }, 240) }));
            cbMode.SelectedIndexChanged += OnConfigChanged;

            chkTight = new CheckBox { Text = T("Seamless Cut (Vertical Merge Only)"), ForeColor = TextWhite, Width = 240, Margin = new Padding(5, 5, 0, 0) };
            // The seamless flag lives on the canvas, and BtnPrintClick reads it back from there
            // when computing the layout.
            chkTight.CheckedChanged += (_, __) => { _previewCanvas.IsTight = chkTight.Checked; _previewCanvas.Invalidate(); };
            gbSettings.Controls.Add(chkTight);

            // 全局
            pnlGlobalContent = CreateSmartCard(panelControls, T("Global Default Settings"));
            // The card and element font combos reuse this array, so all three offer the same
            // choices.
            string[] fontChoices = FontManager.AvailableFonts.ToArray();
            cbGlobalFont = CreateCombo(fontChoices, 145);
            numGlobalFontSize = CreateNumeric(4.0m, 85);
            pnlGlobalContent.Controls.Add(CreateRow(T("Global Font / Size(mm):"), new Control[] { cbGlobalFont, numGlobalFontSize }));

            // The item order must match the SplitStyle enum order, because OnGlobalPropsChanged
            // and UpdateCardProps cast the index directly to SplitStyle.
            cbGlobalSplit = CreateCombo(new string[] { T("Vertical Center"), T("Horizontal (w/ Right Arrow)"), T("Horizontal (w/ Left Arrow)"), T("Diagonal (\\)"), T("Diagonal (/)") }, 240);
            rowGlobalSplit = CreateRow(T("Dual Name Split:"), new Control[] { cbGlobalSplit });
            // The item order must likewise match CustomLineStyle, since the selected index is cast
            // straight to that enum.
            cbGlobalLineStyle = CreateCombo(new string[] { T("Solid"), T("Dense Dot"), T("Dash"), T("Dash Dot"), T("Long Dash"), T("Sparse Dot") }, 145);
            cbGlobalLineStyle.IsLineStylePreview = true;
            numGlobalLineThick = CreateNumeric(1.0m, 85);
            rowGlobalLine = CreateRow(T("Line Style / Thickness:"), new Control[] { cbGlobalLineStyle, numGlobalLineThick });

            pnlGlobalContent.Controls.Add(rowGlobalSplit);
            pnlGlobalContent.Controls.Add(rowGlobalLine);

            // The selections match the cards as they are created, set before the handlers below.
            cbGlobalFont.SelectedItem = "Arial"; cbGlobalSplit.SelectedIndex = (int)SplitStyle.Vertical; cbGlobalLineStyle.SelectedIndex = (int)CustomLineStyle.Dash;
            cbGlobalSplit.SelectedIndexChanged += OnGlobalPropsChanged;
            cbGlobalFont.SelectedIndexChanged += OnGlobalPropsChanged;
            numGlobalFontSize.ValueChanged += OnGlobalPropsChanged;
            cbGlobalLineStyle.SelectedIndexChanged += OnGlobalPropsChanged;
            numGlobalLineThick.ValueChanged += OnGlobalPropsChanged;

            // 排版工具
            pnlMixedTools = CreateSmartCard(panelControls, T("Label Design Tools"));
            // The number passed to AddCardToMix is the card type: 0 LB1x5, 1 LB2x5 and 2 LB2.
            var btnAddLB1x5 = CreateButton(T("+LB1x5"), 75, CardDark); btnAddLB1x5.Click += (_, __) => AddCardToMix(0);
            var btnAddLB2x5 = CreateButton(T("+LB2x5"), 75, CardDark); btnAddLB2x5.Click += (_, __) => AddCardToMix(1);
            var btnAddLB2 = CreateButton(T("+LB2"), 75, CardDark); btnAddLB2.Click += (_, __) => AddCardToMix(2);
            pnlMixedTools.Controls.Add(CreateRow("", new Control[] { btnAddLB1x5, btnAddLB2x5, btnAddLB2 }));
            var btnSort = CreateButton(T("🔄 Auto Rearrange Space"), 240, Color.Teal); btnSort.Click += BtnAutoRearrange_Click;
            pnlMixedTools.Controls.Add(CreateRow("", new Control[] { btnSort }));
            // This button and the LB2 panel's delete button share one handler.
            // BtnDeleteSelected_Click decides whether an element or a card is removed.
            var btnLabelDel = CreateButton(T("❌ Delete Selected Label"), 240, Color.MistyRose);
            btnLabelDel.ForeColor = Color.DarkRed; btnLabelDel.Click += BtnDeleteSelected_Click;
            pnlMixedTools.Controls.Add(CreateRow("", new Control[] { btnLabelDel }));

            // LB2 工具集
            pnlLB2Tools = CreateSmartCard(panelControls, T("LB2 Label Tools"));
            var btnAddText = CreateButton(T("Add Text"), 115, CardDark); btnAddText.Click += BtnAddLB2Text_Click;
            var btnAddTable = CreateButton(T("Add Table"), 115, CardDark); btnAddTable.Click += (_, __) => AddFreeElement(new TableElement { X = 5, Y = 20, Width = 60, Height = 30, Rows = 2, Cols = 2 });
            pnlLB2Tools.Controls.Add(CreateRow("", new Control[] { btnAddText, btnAddTable }));
            chkOverlap = new CheckBox { Text = T("Allow Overlap"), ForeColor = Color.SkyBlue, Width = 240, Checked = true, Margin = new Padding(5, 5, 0, 0) };
            // AddFreeElement reads this flag to choose between cascading placement and an
            // overlap-free slot search.
            chkOverlap.CheckedChanged += (_, __) => _previewCanvas.AllowOverlap = chkOverlap.Checked;
            pnlLB2Tools.Controls.Add(chkOverlap);
            var btnElDel = CreateButton(T("Delete Element"), 240, Color.MistyRose);
            btnElDel.ForeColor = Color.DarkRed; btnElDel.Click += BtnDeleteSelected_Click;
            pnlLB2Tools.Controls.Add(CreateRow("", new Control[] { btnElDel }));

            // 局部编辑
            pnlCardProperties = CreateSmartCard(panelControls, T("Selected Card Properties"));
            pnlCardProperties.BackColor = Color.FromArgb(50, 50, 60);
            cbCardFont = CreateCombo(fontChoices, 145);
            numCardSize = CreateNumeric(4.0m, 85);
            pnlCardProperties.Controls.Add(CreateRow(T("Card Font / Size(mm):"), new Control[] { cbCardFont, numCardSize }));

            cbCardSplit = CreateCombo(new string[] { T("Vertical Center"), T("Horizontal (w/ Right Arrow)"), T("Horizontal (w/ Left Arrow)"), T("Diagonal (\\)"), T("Diagonal (/)") }, 240);
            rowCardSplit = CreateRow(T("Split Line Position:"), new Control[] { cbCardSplit });
            cbCardLineStyle = CreateCombo(new string[] { T("Solid"), T("Dense Dot"), T("Dash"), T("Dash Dot"), T("Long Dash"), T("Sparse Dot") }, 145);
            cbCardLineStyle.IsLineStylePreview = true;
            numCardLineThick = CreateNumeric(1.0m, 85);
            rowCardLine = CreateRow(T("Line Style / Thickness:"), new Control[] { cbCardLineStyle, numCardLineThick });

            pnlCardProperties.Controls.Add(rowCardSplit); pnlCardProperties.Controls.Add(rowCardLine);
            // These handlers run on every value change but return early while _isUpdatingUI is set
            // or no card is selected.
            cbCardFont.SelectedIndexChanged += UpdateCardProps; numCardSize.ValueChanged += UpdateCardProps;
            cbCardSplit.SelectedIndexChanged += UpdateCardProps; cbCardLineStyle.SelectedIndexChanged += UpdateCardProps; numCardLineThick.ValueChanged += UpdateCardProps;

            // 单体编辑
            pnlElementProperties = CreateSmartCard(panelControls, T("Element Properties"));
            pnlElementProperties.BackColor = Color.FromArgb(50, 50, 60);
            // The X and Y boxes take positions relative to the selected card. UpdateElementProps
            // clamps what is typed so the element stays inside the card.
            numX = CreateNumeric(0m, 60); numY = CreateNumeric(0m, 60);
            Button btnLeft = CreateButton(T("Left"), 33, SidebarDark);
            // Left alignment needs no card, because X 0 is always the card's left edge.
            // RefreshPropertyPanel then copies the new X back into numX.
            btnLeft.Click += (_, __) => { if (_previewCanvas.SelectedElement != null) { _previewCanvas.SelectedElement.X = 0; _previewCanvas.Invalidate(); RefreshPropertyPanel(null, null); } };
            Button btnCenter = CreateButton(T("Center"), 33, SidebarDark);
            // For example, card width 86 and element width 60 give X (86 − 60) / 2 = 13.
            btnCenter.Click += (_, __) => { if (_previewCanvas.SelectedElement != null && _previewCanvas.SelectedCard != null) { _previewCanvas.SelectedElement.X = (_previewCanvas.SelectedCard.Width - _previewCanvas.SelectedElement.Width) / 2f; _previewCanvas.Invalidate(); RefreshPropertyPanel(null, null); } };
            Button btnRight = CreateButton(T("Right"), 33, SidebarDark);
            // With the same numbers, right alignment gives X 86 − 60 = 26, so the element's right
            // edge meets the card's edge.
            btnRight.Click += (_, __) => { if (_previewCanvas.SelectedElement != null && _previewCanvas.SelectedCard != null) { _previewCanvas.SelectedElement.X = _previewCanvas.SelectedCard.Width - _previewCanvas.SelectedElement.Width; _previewCanvas.Invalidate(); RefreshPropertyPanel(null, null); } };
            pnlElementProperties.Controls.Add(CreateRow(T("X / Y / Quick Align:"), new Control[] { numX, numY, btnLeft, btnCenter, btnRight }));

            cbElementFont = CreateCombo(fontChoices, 100);
            numElementSize = CreateNumeric(4.0m, 60);
            cbAlign = CreateCombo(new string[] { T("Left Align"), T("Center Align"), T("Right Align") }, 70);
            pnlElementProperties.Controls.Add(CreateRow(T("Font / Size / Align:"), new Control[] { cbElementFont, numElementSize, cbAlign }));

            btnAddRow = CreateButton(T("+Row"), 55, SidebarDark); btnRemoveRow = CreateButton(T("-Row"), 55, SidebarDark);
            btnAddCol = CreateButton(T("+Col"), 55, SidebarDark); btnRemoveCol = CreateButton(T("-Col"), 55, SidebarDark);
            // These buttons repaint even when the selection is not a table. In that case the type
            // test fails and nothing changes.
            btnAddRow.Click += (_, __) => { if (_previewCanvas.SelectedElement is TableElement t1) t1.AddRow(); _previewCanvas.Invalidate(); };
            btnRemoveRow.Click += (_, __) => { if (_previewCanvas.SelectedElement is TableElement t2) t2.RemoveRow(); _previewCanvas.Invalidate(); };
            btnAddCol.Click += (_, __) => { if (_previewCanvas.SelectedElement is TableElement t3) t3.AddCol(); _previewCanvas.Invalidate(); };
            btnRemoveCol.Click += (_, __) => { if (_previewCanvas.SelectedElement is TableElement t4) t4.RemoveCol(); _previewCanvas.Invalidate(); };

            // The border-style item order must match TableStyle, since UpdateElementProps casts
            // the index to it.
            cbElementStyle = CreateCombo(new string[] { T("All Borders"), T("Horizontal Only"), T("Header Underline"), T("Zebra Stripes"), T("Bold Header Grid"), T("No Borders") }, 130);
            numBorderThickness = CreateNumeric(1.0m, 50);
            rowElementTable = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, Margin = new Padding(0) };
            rowElementTable.Controls.Add(CreateRow(T("Add/Remove Row/Col:"), new Control[] { btnAddRow, btnRemoveRow, btnAddCol, btnRemoveCol }));
            rowElementTable.Controls.Add(CreateRow(T("Border Style / Thickness:"), new Control[] { cbElementStyle, numBorderThickness }));
            pnlElementProperties.Controls.Add(rowElementTable);

            numX.ValueChanged += UpdateElementProps; numY.ValueChanged += UpdateElementProps;
            cbElementFont.SelectedIndexChanged += UpdateElementProps; numElementSize.ValueChanged += UpdateElementProps;
            cbElementStyle.SelectedIndexChanged += UpdateElementProps; numBorderThickness.ValueChanged += UpdateElementProps;
            cbAlign.SelectedIndexChanged += UpdateElementProps;

            // 预览区域
            Panel previewContainer = new Panel { Dock = DockStyle.Fill, BackColor = BgDark };
            this.Controls.Add(previewContainer);
            Panel canvasControls = new Panel { Dock = DockStyle.Top, Height = 45, BackColor = SidebarDark, Padding = new Padding(10, 8, 10, 5) };
            Button btnCenterView = CreateButton(T("100% Fit Center"), 120, CardDark); btnCenterView.Location = new Point(10, 8); btnCenterView.Height = 28;
            // Resets zoom and pan only. The zoom label is updated by the ViewportChanged handler
            // below.
            btnCenterView.Click += (_, __) => { _previewCanvas.ZoomFactor = 1f; _previewCanvas.ResetPan(); };
            lblZoomInfo = new Label { Text = "100%", ForeColor = AccentBlue, Font = new Font("Segoe UI", 10, FontStyle.Bold), AutoSize = true, Location = new Point(140, 12) };
            Label hintLabel = new Label { Text = T("💡 Hints: [Double Click] Edit | [Ctrl+Wheel] Zoom | [Shift+Left Click] Pan Canvas | [Drag Bottom-Right] Resize"), ForeColor = Color.Gray, Font = new Font("Segoe UI", 9), AutoSize = true, Location = new Point(220, 13) };
            canvasControls.Controls.Add(btnCenterView); canvasControls.Controls.Add(lblZoomInfo); canvasControls.Controls.Add(hintLabel);
            previewContainer.Controls.Add(canvasControls);

            _previewCanvas = new InteractiveCanvas { Dock = DockStyle.Fill, AllowOverlap = true };
            _previewCanvas.SelectionChanged += RefreshPropertyPanel;
            // The zoom factor is shown as a whole percentage, for example 1.5 gives "150%".
            _previewCanvas.ViewportChanged += (_, __) => { lblZoomInfo.Text = string.Format("{0:F0}%", _previewCanvas.ZoomFactor*100f); };
            // BringToFront moves the fill panel to the front of the z-order, which WinForms docks
            // last. It therefore takes only the space left by the menu and the sidebar.
            previewContainer.Controls.Add(_previewCanvas); previewContainer.BringToFront();
        }

        // -- UI 构造
        private FlowLayoutPanel CreateSmartCard(FlowLayoutPanel parent, string title)
        {
            // Each section is an auto-sizing vertical panel headed by a title label. Hiding it
            // with Visible collapses it within the scrolling sidebar column.
            FlowLayoutPanel card = new FlowLayoutPanel
            {
                Width = 255, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                FlowDirection = FlowDirection.TopDown, WrapContents = false,
                BackColor = CardDark, Margin = new Padding(5, 5, 5, 10), Padding = new Padding(8)
            };
            Label lbl = new Label { Text = title, ForeColor = AccentBlue, Font = new Font("Segoe UI", 10, FontStyle.Bold), AutoSize = true, Margin = new Padding(0, 0, 0, 5) };
            card.Controls.Add(lbl);
            parent.Controls.Add(card);
            return card;
        }

        /// <summary>
        /// Lays out a fixed 240-pixel row: an optional caption at the top, then the controls left
        /// to right with 5-pixel gaps. Controls sit at y 20 under a caption and at y 5 without one.
        /// For example, the element position row places controls of widths 60, 60, 33, 33 and 33 at
        /// x 0, 65, 130, 168 and 206, ending at 239.
        /// </summary>
        private Panel CreateRow(string labelText, params Control[] controls)
        {
            Panel row = new Panel { Width = 240, Height = 48, Margin = new Padding(0) };
            if (!string.IsNullOrEmpty(labelText))
                row.Controls.Add(new Label { Text = labelText, Location = new Point(0, 0), ForeColor = TextWhite, AutoSize = true });
            int currentX = 0;
            int rowY = string.IsNullOrEmpty(labelText) ? 5 : 20;
            foreach (Control c in controls)
            {
                c.Location = new Point(currentX, rowY);
                row.Controls.Add(c);
                currentX += c.Width + 5;
            }
            return row;
        }

        private DarkComboBox CreateCombo(string[] items, int width) { var c = new DarkComboBox { Width = width }; c.Items.AddRange(items); return c; }
        /// <summary>
        /// Every numeric box allows −500 to 1000 in steps of 0.1 with one decimal place.
        /// RefreshPropertyPanel clamps X and Y into this range before assigning them.
        /// </summary>
        private NumericUpDown CreateNumeric(decimal val, int width) => new NumericUpDown { Width = width, Value = val, Minimum = -500, Maximum = 1000, DecimalPlaces = 1, Increment = 0.1m, BackColor = SidebarDark, ForeColor = TextWhite, BorderStyle = BorderStyle.FixedSingle };
        private Button CreateButton(string text, int width, Color bg)
        {
            var b = new Button { Text = text, Width = width, Height = 28, BackColor = bg, ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            b.FlatAppearance.BorderSize = 0;
            return b;
        }

        /// <summary>
        /// Maps the mode index to one of the project's four lists. Any index other than 0, 1 or 2,
        /// including −1, selects the mixed list.
        /// </summary>
        private void SwitchDataPool()
        {
            if (cbMode.SelectedIndex == 0) _previewCanvas.DataSource = _currentProject.Mode0Cards;
            else if (cbMode.SelectedIndex == 1) _previewCanvas.DataSource = _currentProject.Mode1Cards;
            else if (cbMode.SelectedIndex == 2) _previewCanvas.DataSource = _currentProject.Mode2Cards;
            else _previewCanvas.DataSource = _currentProject.Mode3MixedCards;
        }

        /// <summary>
        /// Pushes the global font, size, split, line style and thickness onto every card in the
        /// current list, replacing any per-card values. It then refreshes the side panel so a
        /// selected card's properties show the new values.
        /// </summary>
        private void OnGlobalPropsChanged(object _, EventArgs __)
        {
            if (_isUpdatingUI) return;
            // Arial is the fallback when the font combo has no selection.
            string fName = cbGlobalFont.SelectedItem?.ToString() ?? "Arial";
            float fSize = (float)numGlobalFontSize.Value;
            SplitStyle sSplit = (SplitStyle)cbGlobalSplit.SelectedIndex;
            CustomLineStyle sLine = (CustomLineStyle)cbGlobalLineStyle.SelectedIndex;
            float tLine = (float)numGlobalLineThick.Value;
            foreach (var c in _previewCanvas.DataSource) { c.FontName = fName; c.FontSizeMm = fSize; c.SplitStyle = sSplit; c.LineStyle = sLine; c.LineThickness = tLine; }
            _previewCanvas.Invalidate();
            RefreshPropertyPanel(null, null);
        }

        /// <summary>
        /// Runs on every mode change. It re-points the canvas, tells it the template mode, sets
        /// which panels fit the mode, and fills the list only if it is empty. Returning to a mode
        /// therefore keeps the cards already edited there.
        /// </summary>
        private void OnConfigChanged(object _, EventArgs __)
        {
            SwitchDataPool();
            _previewCanvas.TemplateMode = cbMode.SelectedIndex;
            pnlGlobalContent.Visible = (cbMode.SelectedIndex == 0 || cbMode.SelectedIndex == 1);
            pnlMixedTools.Visible = (cbMode.SelectedIndex == 3);
            
            // Seamless cutting is not offered in mixed mode, so the check box is cleared there and
            // the canvas flag is cleared as well.
            chkTight.Enabled = (cbMode.SelectedIndex != 3);
            if (cbMode.SelectedIndex == 3) {
                chkTight.Checked = false;
                _previewCanvas.IsTight = false;
            }

            bool isDual = (cbMode.SelectedIndex == 1);
            rowGlobalSplit.Visible = isDual; rowGlobalLine.Visible = isDual;
            // All selection-dependent panels start hidden. RefreshPropertyPanel shows them again
            // on the next canvas selection.
            pnlLB2Tools.Visible = false; pnlCardProperties.Visible = false; pnlElementProperties.Visible = false;
            if (cbMode.SelectedIndex == 0 && _previewCanvas.DataSource.Count == 0) {
                // The card count comes from the layout engine's per-sheet capacity for this card
                // size and the current seamless flag, so one page is filled.
                int cap = LabelLayoutEngine.CalculateMaxCapacity(SingleCardWidth, SingleCardHeight, chkTight.Checked).MaxPerSheet;
                for (int i = 0; i < cap; i++) _previewCanvas.DataSource.Add(new LabelCard { CardType = 0, Width = SingleCardWidth, Height = SingleCardHeight });
            } else if (cbMode.SelectedIndex == 1 && _previewCanvas.DataSource.Count == 0) {
                int cap = LabelLayoutEngine.CalculateMaxCapacity(DualCardWidth, DualCardHeight, chkTight.Checked).MaxPerSheet;
                // Dual-name cards are created with a dashed 1-unit split line, which matches the
                // global defaults selected during setup.
                for (int i = 0; i < cap; i++) _previewCanvas.DataSource.Add(new LabelCard { CardType = 1, Width = DualCardWidth, Height = DualCardHeight, LineStyle = CustomLineStyle.Dash, LineThickness = 1f });
            } else if (cbMode.SelectedIndex == 2 && _previewCanvas.DataSource.Count == 0) {
                int cap = LabelLayoutEngine.CalculateMaxCapacity(LargeCardWidth, LargeCardHeight, chkTight.Checked).MaxPerSheet;
                for (int i = 0; i < cap; i++) _previewCanvas.DataSource.Add(new LabelCard { CardType = 2, Width = LargeCardWidth, Height = LargeCardHeight });
            }
            lblCapacityInfo.Text = T("Total Elements on A4: ") + _previewCanvas.DataSource.Count.ToString();
            _previewCanvas.Invalidate();
        }

        /// <summary>
        /// Any type other than 0 or 1 gets the large card size. The layout engine rejects the card
        /// with a warning when it no longer fits on the sheet in mixed mode.
        /// </summary>
        private void AddCardToMix(int type)
        {
            float w = type == 0 ? SingleCardWidth : (type == 1 ? DualCardWidth : LargeCardWidth);
            float h = type == 0 ? SingleCardHeight : (type == 1 ? DualCardHeight : LargeCardHeight);
            if (!LabelLayoutEngine.CanFitNewCardInMixedMode(_previewCanvas.DataSource, w, h))
            {
                MessageBox.Show(T("A4 space is full! Cannot add more cards."), T("Capacity Warning"));
                return;
            }
            _previewCanvas.DataSource.Add(new LabelCard { CardType = type, Width = w, Height = h, LineStyle = CustomLineStyle.Dash });
            _previewCanvas.Invalidate();
            lblCapacityInfo.Text = T("Total Elements on A4: ") + _previewCanvas.DataSource.Count.ToString();
        }

        private void BtnAutoRearrange_Click(object _, EventArgs __)
        {
            if (_previewCanvas.DataSource.Count == 0) return;
            // Sorts by area, largest first, because b is compared with a. For example, a large
            // card (86 × 84.5 = 7267) moves ahead of an LB1x5 (62 × 13.5 = 837), which moves ahead
            // of an LB2x5 (48 × 13.5 = 648). The print layout follows list order, so this changes
            // where cards are placed.
            _previewCanvas.DataSource.Sort((a, b) => (b.Width * b.Height).CompareTo(a.Width * a.Height));
            _previewCanvas.Invalidate();
        }

        /// <summary>
        /// Copies the canvas selection into the side controls. A card alone shows the card panel,
        /// any element shows the element panel, and no selection hides both. The LB2 tools appear
        /// whenever the selected card is type 2. Every assignment runs under _isUpdatingUI so the
        /// change handlers ignore it.
        /// </summary>
        private void RefreshPropertyPanel(object _, EventArgs __)
        {
            _isUpdatingUI = true;
            var el = _previewCanvas.SelectedElement;
            var card = _previewCanvas.SelectedCard;
            bool isLB2 = (card != null && card.CardType == 2);
            pnlLB2Tools.Visible = isLB2;
            if (card != null && el == null)
            {
                pnlCardProperties.Visible = true; pnlElementProperties.Visible = false;
                cbCardFont.SelectedItem = card.FontName; numCardSize.Value = (decimal)card.FontSizeMm;
                bool showSplit = (card.CardType == 1);
                rowCardSplit.Visible = showSplit; rowCardLine.Visible = showSplit;
                // Split and line values are only loaded for type 1 cards, since those rows are
                // hidden for the other types.
                if (showSplit) { cbCardSplit.SelectedIndex = (int)card.SplitStyle; cbCardLineStyle.SelectedIndex = (int)card.LineStyle; numCardLineThick.Value = (decimal)card.LineThickness; }
            }
            else if (el != null)
            {
                pnlCardProperties.Visible = false; pnlElementProperties.Visible = true;
                // This shows the element's own X and Y, clamped so the element stays inside the
                // card.
                if (card != null)
                {
                    // For example, card width 86, element width 60 and X 40 gives 26. If
                    // the element is wider than the card, Min turns negative and Max lifts it to
                    // 0.
                    decimal cx = (decimal)Math.Max(0f, Math.Min(card.Width - el.Width, el.X));
                    decimal cy = (decimal)Math.Max(0f, Math.Min(card.Height - el.Height, el.Y));
                    // The value is also clamped to the box's own limits, because NumericUpDown
                    // throws when Value is set outside Minimum and Maximum.
                    numX.Value = Math.Max(numX.Minimum, Math.Min(numX.Maximum, cx));
                    numY.Value = Math.Max(numY.Minimum, Math.Min(numY.Maximum, cy));
                }
                cbElementFont.SelectedItem = el.FontName; numElementSize.Value = (decimal)el.FontSizeMm;
                // Near maps to 0 and Center to 1. Any other alignment shows as 2, the reverse of
                // the mapping in UpdateElementProps.
                cbAlign.SelectedIndex = el.Alignment == StringAlignment.Near ? 0 : (el.Alignment == StringAlignment.Center ? 1 : 2);
                if (el is TableElement t) { rowElementTable.Visible = true; cbElementStyle.SelectedIndex = (int)t.Style; numBorderThickness.Value = (decimal)t.BorderThickness; }
                else rowElementTable.Visible = false;
            }
            else
            {
                pnlCardProperties.Visible = false; pnlElementProperties.Visible = false;
            }
            _isUpdatingUI = false;
        }

        /// <summary>
        /// Writes the card panel's values into the selected card. Split and line settings are only
        /// written for type 1 cards, whose panel shows those rows.
        /// </summary>
        private void UpdateCardProps(object _, EventArgs __)
        {
            if (_isUpdatingUI || _previewCanvas.SelectedCard == null) return;
            _previewCanvas.SelectedCard.FontName = cbCardFont.SelectedItem?.ToString() ?? "Arial";
            _previewCanvas.SelectedCard.FontSizeMm = (float)numCardSize.Value;
            if (_previewCanvas.SelectedCard.CardType == 1) {
                _previewCanvas.SelectedCard.SplitStyle = (SplitStyle)cbCardSplit.SelectedIndex;
                _previewCanvas.SelectedCard.LineStyle = (CustomLineStyle)cbCardLineStyle.SelectedIndex;
                _previewCanvas.SelectedCard.LineThickness = (float)numCardLineThick.Value;
            }
            _previewCanvas.Invalidate();
        }

        private void UpdateElementProps(object _, EventArgs __)
        {
            // Every call rewrites all element properties from the controls. The controls hold the
            // current values after RefreshPropertyPanel, so only the changed one actually differs.
            if (_isUpdatingUI || _previewCanvas.SelectedElement == null) return;
            var el = _previewCanvas.SelectedElement;
            var card = _previewCanvas.SelectedCard;
            float x = (float)numX.Value, y = (float)numY.Value;
            if (card != null)
            {
                // The position is clamped into the card. For example, card width 48, element width
                // 40 and typed X 20 give Min(8, 20) = 8.
                el.X = Math.Max(0, Math.Min(card.Width - el.Width, x));
                el.Y = Math.Max(0, Math.Min(card.Height - el.Height, y));
                // When clamping changed the typed value, the clamped value is written back under
                // the guard so the boxes agree with the model without re-entering this handler.
                if (x != el.X || y != el.Y) { _isUpdatingUI = true; numX.Value = (decimal)el.X; numY.Value = (decimal)el.Y; _isUpdatingUI = false; }
            } else { el.X = x; el.Y = y; }
            el.FontName = cbElementFont.SelectedItem?.ToString() ?? "Arial";
            el.FontSizeMm = (float)numElementSize.Value;
            el.Alignment = cbAlign.SelectedIndex == 0 ? StringAlignment.Near : (cbAlign.SelectedIndex == 1 ? StringAlignment.Center : StringAlignment.Far);
            if (el is TableElement t) { t.Style = (TableStyle)cbElementStyle.SelectedIndex; t.BorderThickness = (float)numBorderThickness.Value; }
            _previewCanvas.Invalidate();
        }

        private void BtnAddLB2Text_Click(object _, EventArgs __)
        {
            if (_previewCanvas.SelectedCard != null && _previewCanvas.SelectedCard.CardType == 2) {
                int textCount = 0;
                foreach(var el in _previewCanvas.SelectedCard.CustomElements) if (el is TextElement) textCount++;
                // Only text elements count toward the limit of five, so tables can still be added
                // when it is reached.
                if (textCount >= 5) { MessageBox.Show(T("Max 5 text elements allowed per template!")); return; }
                AddFreeElement(new TextElement { Text = "Double Click", X = 5, Y = 5, Width = 40, Height = 10 });
            } else MessageBox.Show(T("Please select a LB2 label first."));
        }

        private void AddFreeElement(BaseElement newEl)
        {
            // This expects a selected card. BtnAddLB2Text_Click checks for one before calling.
            var card = _previewCanvas.SelectedCard;
            if (_previewCanvas.AllowOverlap) {
                // With overlap allowed, new elements cascade diagonally by 2 per existing element
                // and wrap every ten. For example, count 3 gives 5 + 6 = 11, and count 10 gives 5
                // + (20 % 20) = 5.
                newEl.X = 5 + (card.CustomElements.Count * 2 % 20);
                newEl.Y = 5 + (card.CustomElements.Count * 2 % 20);
                card.CustomElements.Add(newEl); _previewCanvas.Invalidate();
            } else {
                // Without overlap, slots are tested down the card at y 5, 17, 29, 41, 53 and 65,
                // with a test rectangle at X 5, the X both callers give new elements. The first
                // slot that intersects no existing element wins; if none is free, a message is
                // shown instead.
                float curY = 5; bool added=false;
                while (curY < 70) {
                    var cand = new RectangleF(5, curY, newEl.Width, newEl.Height);
                    bool overlaps = false;
                    foreach(var ex in card.CustomElements) if(new RectangleF(ex.X, ex.Y, ex.Width, ex.Height).IntersectsWith(cand)) { overlaps=true; break; }
                    if(!overlaps) { newEl.Y = curY; card.CustomElements.Add(newEl); added=true; break; }
                    curY += 12;
                }
                if(added) _previewCanvas.Invalidate(); else MessageBox.Show(T("Not enough space or overlap detected!"));
            }
        }

        private void BtnDeleteSelected_Click(object _, EventArgs __)
        {
            // A selected element is removed before its card is considered. Cards can only be
            // removed in mixed mode, because the other modes are filled automatically.
            if (_previewCanvas.SelectedElement != null && _previewCanvas.SelectedCard != null) {
                _previewCanvas.SelectedCard.CustomElements.Remove(_previewCanvas.SelectedElement);
            } else if (_previewCanvas.SelectedCard != null && cbMode.SelectedIndex == 3) {
                _previewCanvas.DataSource.Remove(_previewCanvas.SelectedCard);
            } else { MessageBox.Show(T("Cannot delete labels in auto-fill mode. Only supported in Mixed mode.")); return; }
            // Refreshing after removal updates the panels and the count shown under the sidebar.
            RefreshPropertyPanel(null, null); _previewCanvas.Invalidate();
            lblCapacityInfo.Text = T("Total Elements on A4: ") + _previewCanvas.DataSource.Count.ToString();
        }

        private void BtnPrintClick(object _, EventArgs __)
        {
            var pd = new PrintDocument();
            // PaperSize is given in hundredths of an inch, so 827 × 1169 is A4 (210 × 297 mm).
            pd.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169);
            pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            pd.PrintPage += (s, ev) => {
                // sX equals 100 / 25.4, the number of hundredths of an inch per millimetre, the
                // unit print graphics use by default. The transform cancels the printable-area
                // offset so positions are measured from the paper's edge.
                float sX = 3.937008f, oX = ev.PageSettings.PrintableArea.Left, oY = ev.PageSettings.PrintableArea.Top;
                ev.Graphics.TranslateTransform(-oX, -oY);
                // Positions are computed at print time from the current list, the seamless flag
                // and the mode. pos[i] is indexed in parallel with DataSource.
                var pos = LabelLayoutEngine.CalculateLayout(_previewCanvas.DataSource, _previewCanvas.IsTight, cbMode.SelectedIndex);
                for (int i = 0; i < _previewCanvas.DataSource.Count; i++) {
                    _previewCanvas.DataSource[i].DrawCard(ev.Graphics, pos[i].X, pos[i].Y, sX, true);
                }
                // Everything goes onto a single page, and no further pages are requested.
                ev.HasMorePages = false;
            };
            // The document is printed only when the dialog is confirmed. Both objects are disposed
            // afterwards either way.
            using (pd) using (var dialog = new PrintDialog { Document = pd }) if (dialog.ShowDialog() == DialogResult.OK) pd.Print();
        }

        private void SaveProject() { using (var d = new SaveFileDialog { Filter = "Label Project|*.lbl" }) { if (d.ShowDialog() == DialogResult.OK) { ProjectData.SaveToFile(d.FileName, _currentProject); MessageBox.Show(T("Saved successfully!")); } } }
        /// <summary>
        /// Loading replaces the whole project and re-points the canvas to the new list for the mode
        /// already selected. The mode combo itself is left unchanged.
        /// </summary>
        private void LoadProject() { using (var d = new OpenFileDialog { Filter = "Label Project|*.lbl" }) { if (d.ShowDialog() == DialogResult.OK) { _currentProject = ProjectData.LoadFromFile(d.FileName); SwitchDataPool(); MessageBox.Show(T("Loaded successfully!")); } } }

        protected override void Dispose(bool disposing)
        {
            // Follows the designer dispose pattern: owned components are released only on an
            // explicit dispose, then the base form cleans up.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup that loads the window icon from resources and wires Form1_Load. The
        /// size and title set here are overwritten later by SetupUXOptimizedUI.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "Form1";
            this.Text = "Form1";
            this.Load += new EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
        }
    }
}
