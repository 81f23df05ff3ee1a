namespace Stokes
{
    partial class ProgramSettings
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgramSettings));
            this.PanelBox = new System.Windows.Forms.Panel();
            this.Gas_box = new System.Windows.Forms.GroupBox();
            this.Head_un = new System.Windows.Forms.ComboBox();
            this.l_s_Head = new System.Windows.Forms.Label();
            this.Density_un = new System.Windows.Forms.ComboBox();
            this.Viscosity_un = new System.Windows.Forms.ComboBox();
            this.l_s_Density = new System.Windows.Forms.Label();
            this.Pressure_un = new System.Windows.Forms.ComboBox();
            this.l_s_Viscosity = new System.Windows.Forms.Label();
            this.l_s_InitPressure = new System.Windows.Forms.Label();
            this.Pipe_box = new System.Windows.Forms.GroupBox();
            this.PressureLoss_un = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.Roughness_un = new System.Windows.Forms.ComboBox();
            this.Length_un = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.Diameter_un = new System.Windows.Forms.ComboBox();
            this.Speed_un = new System.Windows.Forms.ComboBox();
            this.l_p_Length = new System.Windows.Forms.Label();
            this.l_p_Diameter = new System.Windows.Forms.Label();
            this.Debit_un = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.Un_label = new System.Windows.Forms.Label();
            this.Size_box = new System.Windows.Forms.GroupBox();
            this.SchemeHeight = new System.Windows.Forms.NumericUpDown();
            this.l_Y = new System.Windows.Forms.Label();
            this.SchemeWidth = new System.Windows.Forms.NumericUpDown();
            this.l_X = new System.Windows.Forms.Label();
            this.ProjectSet_label = new System.Windows.Forms.Label();
            this.Okey_btn = new System.Windows.Forms.Button();
            this.Cancel_btn = new System.Windows.Forms.Button();
            this.Apply_btn = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.PanelBox.SuspendLayout();
            this.Gas_box.SuspendLayout();
            this.Pipe_box.SuspendLayout();
            this.Size_box.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SchemeHeight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SchemeWidth)).BeginInit();
            this.panel2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // PanelBox
            // 
            this.PanelBox.AutoScroll = true;
            this.PanelBox.BackColor = System.Drawing.Color.Transparent;
            this.PanelBox.Controls.Add(this.Gas_box);
            this.PanelBox.Controls.Add(this.Pipe_box);
            this.PanelBox.Controls.Add(this.Un_label);
            this.PanelBox.Controls.Add(this.Size_box);
            this.PanelBox.Controls.Add(this.ProjectSet_label);
            this.PanelBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelBox.Location = new System.Drawing.Point(3, 3);
            this.PanelBox.Name = "PanelBox";
            this.PanelBox.Size = new System.Drawing.Size(407, 548);
            this.PanelBox.TabIndex = 0;
            this.PanelBox.MouseClick += new System.Windows.Forms.MouseEventHandler(this.ProgramSettings_MouseClick);
            // 
            // Gas_box
            // 
            this.Gas_box.Controls.Add(this.Head_un);
            this.Gas_box.Controls.Add(this.l_s_Head);
            this.Gas_box.Controls.Add(this.Density_un);
            this.Gas_box.Controls.Add(this.Viscosity_un);
            this.Gas_box.Controls.Add(this.l_s_Density);
            this.Gas_box.Controls.Add(this.Pressure_un);
            this.Gas_box.Controls.Add(this.l_s_Viscosity);
            this.Gas_box.Controls.Add(this.l_s_InitPressure);
            this.Gas_box.Location = new System.Drawing.Point(36, 276);
            this.Gas_box.Margin = new System.Windows.Forms.Padding(40, 20, 3, 3);
            this.Gas_box.Name = "Gas_box";
            this.Gas_box.Size = new System.Drawing.Size(340, 136);
            this.Gas_box.TabIndex = 5;
            this.Gas_box.TabStop = false;
            this.Gas_box.Text = "Газ / Жидкость";
            // 
            // Head_un
            // 
            this.Head_un.FormattingEnabled = true;
            this.Head_un.Items.AddRange(new object[] {
            "м",
            "км"});
            this.Head_un.Location = new System.Drawing.Point(217, 99);
            this.Head_un.Name = "Head_un";
            this.Head_un.Size = new System.Drawing.Size(113, 21);
            this.Head_un.TabIndex = 44;
            this.Head_un.Text = "м";
            this.Head_un.TextChanged += new System.EventHandler(this.TextChanged_ctr);
            // 
            // l_s_Head
            // 
            this.l_s_Head.Location = new System.Drawing.Point(6, 98);
            this.l_s_Head.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.l_s_Head.Name = "l_s_Head";
            this.l_s_Head.Size = new System.Drawing.Size(198, 20);
            this.l_s_Head.TabIndex = 47;
            this.l_s_Head.Text = "Напор, геодезические отметки:";
            this.l_s_Head.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Density_un
            // 
            this.Density_un.FormattingEnabled = true;
            this.Density_un.Items.AddRange(new object[] {
            "г/м3",
            "кг/м3",
            "г/см3"});
            this.Density_un.Location = new System.Drawing.Point(217, 21);
            this.Density_un.Name = "Density_un";
            this.Density_un.Size = new System.Drawing.Size(113, 21);
            this.Density_un.TabIndex = 41;
            this.Density_un.Text = "г/м3";
            this.Density_un.TextChanged += new System.EventHandler(this.TextChanged_ctr);
            // 
            // Viscosity_un
            // 
            this.Viscosity_un.FormattingEnabled = true;
            this.Viscosity_un.Items.AddRange(new object[] {
            "м2/с",
            "см2/с",
            "мм2/с",
            "Ст",
            "сСт"});
            this.Viscosity_un.Location = new System.Drawing.Point(217, 47);
            this.Viscosity_un.Name = "Viscosity_un";
            this.Viscosity_un.Size = new System.Drawing.Size(113, 21);
            this.Viscosity_un.TabIndex = 42;
            this.Viscosity_un.Text = "м2/с";
            this.Viscosity_un.TextChanged += new System.EventHandler(this.TextChanged_ctr);
            // 
            // l_s_Density
            // 
            this.l_s_Density.Location = new System.Drawing.Point(6, 20);
            this.l_s_Density.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.l_s_Density.Name = "l_s_Density";
            this.l_s_Density.Size = new System.Drawing.Size(198, 20);
            this.l_s_Density.TabIndex = 25;
            this.l_s_Density.Text = "Плотность:";
            this.l_s_Density.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Pressure_un
            // 
            this.Pressure_un.FormattingEnabled = true;
            this.Pressure_un.Items.AddRange(new object[] {
            "Па",
            "МПа",
            "бар",
            "атм",
            "кгс/см2"});
            this.Pressure_un.Location = new System.Drawing.Point(217, 73);
            this.Pressure_un.Name = "Pressure_un";
            this.Pressure_un.Size = new System.Drawing.Size(113, 21);
            this.Pressure_un.TabIndex = 43;
            this.Pressure_un.Text = "МПа";
            this.Pressure_un.TextChanged += new System.EventHandler(this.TextChanged_ctr);
            // 
            // l_s_Viscosity
            // 
            this.l_s_Viscosity.Location = new System.Drawing.Point(5, 46);
            this.l_s_Viscosity.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.l_s_Viscosity.Name = "l_s_Viscosity";
            this.l_s_Viscosity.Size = new System.Drawing.Size(198, 20);
            this.l_s_Viscosity.TabIndex = 26;
            this.l_s_Viscosity.Text = "Кинематическая вязкость:";
            this.l_s_Viscosity.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // l_s_InitPressure
            // 
            this.l_s_InitPressure.Location = new System.Drawing.Point(6, 72);
            this.l_s_InitPressure.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.l_s_InitPressure.Name = "l_s_InitPressure";
            this.l_s_InitPressure.Size = new System.Drawing.Size(198, 20);
            this.l_s_InitPressure.TabIndex = 27;
            this.l_s_InitPressure.Text = "Давление:";
            this.l_s_InitPressure.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Pipe_box
            // 
            this.Pipe_box.Controls.Add(this.PressureLoss_un);
            this.Pipe_box.Controls.Add(this.label3);
            this.Pipe_box.Controls.Add(this.Roughness_un);
            this.Pipe_box.Controls.Add(this.Length_un);
            this.Pipe_box.Controls.Add(this.label1);
            this.Pipe_box.Controls.Add(this.Diameter_un);
            this.Pipe_box.Controls.Add(this.Speed_un);
            this.Pipe_box.Controls.Add(this.l_p_Length);
            this.Pipe_box.Controls.Add(this.l_p_Diameter);
            this.Pipe_box.Controls.Add(this.Debit_un);
            this.Pipe_box.Controls.Add(this.label4);
            this.Pipe_box.Controls.Add(this.label2);
            this.Pipe_box.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Pipe_box.Location = new System.Drawing.Point(36, 43);
            this.Pipe_box.Margin = new System.Windows.Forms.Padding(40, 20, 3, 3);
            this.Pipe_box.Name = "Pipe_box";
            this.Pipe_box.Size = new System.Drawing.Size(340, 196);
            this.Pipe_box.TabIndex = 4;
            this.Pipe_box.TabStop = false;
            this.Pipe_box.Text = "Трубы";
            // 
            // PressureLoss_un
            // 
            this.PressureLoss_un.FormattingEnabled = true;
            this.PressureLoss_un.Items.AddRange(new object[] {
            "Па",
            "МПа",
            "бар",
            "атм",
            "кгс/см2"});
            this.PressureLoss_un.Location = new System.Drawing.Point(217, 157);
            this.PressureLoss_un.Name = "PressureLoss_un";
            this.PressureLoss_un.Size = new System.Drawing.Size(113, 21);
            this.PressureLoss_un.TabIndex = 36;
            this.PressureLoss_un.Text = "Па";
            this.PressureLoss_un.TextChanged += new System.EventHandler(this.TextChanged_ctr);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(6, 158);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(198, 20);
            this.label3.TabIndex = 48;
            this.label3.Text = "Потеря давления:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Roughness_un
            // 
            this.Roughness_un.FormattingEnabled = true;
            this.Roughness_un.Items.AddRange(new object[] {
            "мм",
            "см",
            "м"});
            this.Roughness_un.Location = new System.Drawing.Point(217, 76);
            this.Roughness_un.Name = "Roughness_un";
            this.Roughness_un.Size = new System.Drawing.Size(113, 21);
            this.Roughness_un.TabIndex = 33;
            this.Roughness_un.Text = "мм";
            this.Roughness_un.TextChanged += new System.EventHandler(this.TextChanged_ctr);
            // 
            // Length_un
            // 
            this.Length_un.FormattingEnabled = true;
            this.Length_un.Items.AddRange(new object[] {
            "м",
            "км"});
            this.Length_un.Location = new System.Drawing.Point(217, 23);
            this.Length_un.Name = "Length_un";
            this.Length_un.Size = new System.Drawing.Size(113, 21);
            this.Length_un.TabIndex = 31;
            this.Length_un.Text = "м";
            this.Length_un.TextChanged += new System.EventHandler(this.TextChanged_ctr);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(6, 75);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(198, 20);
            this.label1.TabIndex = 46;
            this.label1.Text = "Усл. шероховатость:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Diameter_un
            // 
            this.Diameter_un.FormattingEnabled = true;
            this.Diameter_un.Items.AddRange(new object[] {
            "мм",
            "см",
            "м"});
            this.Diameter_un.Location = new System.Drawing.Point(217, 49);
            this.Diameter_un.Name = "Diameter_un";
            this.Diameter_un.Size = new System.Drawing.Size(113, 21);
            this.Diameter_un.TabIndex = 32;
            this.Diameter_un.Text = "мм";
            this.Diameter_un.TextChanged += new System.EventHandler(this.TextChanged_ctr);
            // 
            // Speed_un
            // 
            this.Speed_un.FormattingEnabled = true;
            this.Speed_un.Items.AddRange(new object[] {
            "м/с",
            "км/ч"});
            this.Speed_un.Location = new System.Drawing.Point(217, 103);
            this.Speed_un.Name = "Speed_un";
            this.Speed_un.Size = new System.Drawing.Size(113, 21);
            this.Speed_un.TabIndex = 34;
            this.Speed_un.Text = "м/с";
            this.Speed_un.TextChanged += new System.EventHandler(this.TextChanged_ctr);
            // 
            // l_p_Length
            // 
            this.l_p_Length.Location = new System.Drawing.Point(6, 22);
            this.l_p_Length.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.l_p_Length.Name = "l_p_Length";
            this.l_p_Length.Size = new System.Drawing.Size(198, 20);
            this.l_p_Length.TabIndex = 39;
            this.l_p_Length.Text = "Длина труб:";
            this.l_p_Length.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // l_p_Diameter
            // 
            this.l_p_Diameter.Location = new System.Drawing.Point(6, 48);
            this.l_p_Diameter.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.l_p_Diameter.Name = "l_p_Diameter";
            this.l_p_Diameter.Size = new System.Drawing.Size(198, 20);
            this.l_p_Diameter.TabIndex = 40;
            this.l_p_Diameter.Text = "Диаметр:";
            this.l_p_Diameter.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Debit_un
            // 
            this.Debit_un.FormattingEnabled = true;
            this.Debit_un.Items.AddRange(new object[] {
            "м3/ч",
            "м3/мин",
            "м3/с",
            "м3/год",
            "л/ч",
            "л/мин",
            "л/с"});
            this.Debit_un.Location = new System.Drawing.Point(217, 130);
            this.Debit_un.Name = "Debit_un";
            this.Debit_un.Size = new System.Drawing.Size(113, 21);
            this.Debit_un.TabIndex = 35;
            this.Debit_un.Text = "м3/ч";
            this.Debit_un.TextChanged += new System.EventHandler(this.TextChanged_ctr);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(6, 102);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(198, 20);
            this.label4.TabIndex = 29;
            this.label4.Text = "Скорость потока:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(6, 129);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(198, 20);
            this.label2.TabIndex = 30;
            this.label2.Text = "Расход:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Un_label
            // 
            this.Un_label.AutoSize = true;
            this.Un_label.Location = new System.Drawing.Point(9, 10);
            this.Un_label.Margin = new System.Windows.Forms.Padding(3, 40, 3, 0);
            this.Un_label.Name = "Un_label";
            this.Un_label.Size = new System.Drawing.Size(111, 13);
            this.Un_label.TabIndex = 2;
            this.Un_label.Text = "Единицы измерения";
            // 
            // Size_box
            // 
            this.Size_box.BackColor = System.Drawing.Color.Transparent;
            this.Size_box.Controls.Add(this.SchemeHeight);
            this.Size_box.Controls.Add(this.l_Y);
            this.Size_box.Controls.Add(this.SchemeWidth);
            this.Size_box.Controls.Add(this.l_X);
            this.Size_box.Location = new System.Drawing.Point(36, 469);
            this.Size_box.Margin = new System.Windows.Forms.Padding(40, 20, 40, 3);
            this.Size_box.Name = "Size_box";
            this.Size_box.Size = new System.Drawing.Size(340, 66);
            this.Size_box.TabIndex = 6;
            this.Size_box.TabStop = false;
            this.Size_box.Text = "Размер поля по умолчанию";
            // 
            // SchemeHeight
            // 
            this.SchemeHeight.Increment = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.SchemeHeight.Location = new System.Drawing.Point(155, 25);
            this.SchemeHeight.Maximum = new decimal(new int[] {
            800000,
            0,
            0,
            0});
            this.SchemeHeight.Minimum = new decimal(new int[] {
            2000,
            0,
            0,
            0});
            this.SchemeHeight.Name = "SchemeHeight";
            this.SchemeHeight.Size = new System.Drawing.Size(120, 20);
            this.SchemeHeight.TabIndex = 52;
            this.SchemeHeight.ThousandsSeparator = true;
            this.SchemeHeight.Value = new decimal(new int[] {
            2000,
            0,
            0,
            0});
            this.SchemeHeight.ValueChanged += new System.EventHandler(this.TextChanged_ctr);
            // 
            // l_Y
            // 
            this.l_Y.AutoSize = true;
            this.l_Y.Location = new System.Drawing.Point(281, 27);
            this.l_Y.Name = "l_Y";
            this.l_Y.Size = new System.Drawing.Size(18, 13);
            this.l_Y.TabIndex = 6;
            this.l_Y.Text = "px";
            this.l_Y.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // SchemeWidth
            // 
            this.SchemeWidth.Increment = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.SchemeWidth.Location = new System.Drawing.Point(9, 25);
            this.SchemeWidth.Maximum = new decimal(new int[] {
            800000,
            0,
            0,
            0});
            this.SchemeWidth.Minimum = new decimal(new int[] {
            2000,
            0,
            0,
            0});
            this.SchemeWidth.Name = "SchemeWidth";
            this.SchemeWidth.Size = new System.Drawing.Size(120, 20);
            this.SchemeWidth.TabIndex = 51;
            this.SchemeWidth.ThousandsSeparator = true;
            this.SchemeWidth.Value = new decimal(new int[] {
            2000,
            0,
            0,
            0});
            this.SchemeWidth.ValueChanged += new System.EventHandler(this.TextChanged_ctr);
            // 
            // l_X
            // 
            this.l_X.AutoSize = true;
            this.l_X.Location = new System.Drawing.Point(135, 29);
            this.l_X.Name = "l_X";
            this.l_X.Size = new System.Drawing.Size(14, 13);
            this.l_X.TabIndex = 4;
            this.l_X.Text = "X";
            this.l_X.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ProjectSet_label
            // 
            this.ProjectSet_label.AutoSize = true;
            this.ProjectSet_label.Location = new System.Drawing.Point(9, 436);
            this.ProjectSet_label.Name = "ProjectSet_label";
            this.ProjectSet_label.Size = new System.Drawing.Size(79, 13);
            this.ProjectSet_label.TabIndex = 0;
            this.ProjectSet_label.Text = "Новый проект";
            // 
            // Okey_btn
            // 
            this.Okey_btn.Location = new System.Drawing.Point(142, 10);
            this.Okey_btn.Margin = new System.Windows.Forms.Padding(3, 40, 3, 10);
            this.Okey_btn.Name = "Okey_btn";
            this.Okey_btn.Size = new System.Drawing.Size(75, 23);
            this.Okey_btn.TabIndex = 1;
            this.Okey_btn.Text = "Ок";
            this.Okey_btn.UseVisualStyleBackColor = true;
            this.Okey_btn.Click += new System.EventHandler(this.Okey_btn_Click);
            // 
            // Cancel_btn
            // 
            this.Cancel_btn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel_btn.Location = new System.Drawing.Point(223, 10);
            this.Cancel_btn.Name = "Cancel_btn";
            this.Cancel_btn.Size = new System.Drawing.Size(75, 23);
            this.Cancel_btn.TabIndex = 2;
            this.Cancel_btn.Text = "Отмена";
            this.Cancel_btn.UseVisualStyleBackColor = true;
            // 
            // Apply_btn
            // 
            this.Apply_btn.Location = new System.Drawing.Point(304, 10);
            this.Apply_btn.Name = "Apply_btn";
            this.Apply_btn.Size = new System.Drawing.Size(75, 23);
            this.Apply_btn.TabIndex = 3;
            this.Apply_btn.Text = "Применить";
            this.Apply_btn.UseVisualStyleBackColor = true;
            this.Apply_btn.Click += new System.EventHandler(this.Apply_btn_Click);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Transparent;
            this.panel2.Controls.Add(this.Okey_btn);
            this.panel2.Controls.Add(this.Cancel_btn);
            this.panel2.Controls.Add(this.Apply_btn);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(3, 554);
            this.panel2.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(407, 52);
            this.panel2.TabIndex = 7;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.PanelBox, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 91.019F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 8.981002F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(413, 609);
            this.tableLayoutPanel1.TabIndex = 8;
            // 
            // ProgramSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
            this.ClientSize = new System.Drawing.Size(413, 609);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "ProgramSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Стокс — настройки программы";
            this.Load += new System.EventHandler(this.ProgramSettings_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Cancel_Esc);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.ProgramSettings_MouseClick);
            this.PanelBox.ResumeLayout(false);
            this.PanelBox.PerformLayout();
            this.Gas_box.ResumeLayout(false);
            this.Pipe_box.ResumeLayout(false);
            this.Size_box.ResumeLayout(false);
            this.Size_box.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SchemeHeight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SchemeWidth)).EndInit();
            this.panel2.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel PanelBox;
        private System.Windows.Forms.GroupBox Gas_box;
        private System.Windows.Forms.GroupBox Pipe_box;
        private System.Windows.Forms.Label Un_label;
        private System.Windows.Forms.GroupBox Size_box;
        private System.Windows.Forms.Label ProjectSet_label;
        private System.Windows.Forms.NumericUpDown SchemeHeight;
        private System.Windows.Forms.Label l_Y;
        private System.Windows.Forms.NumericUpDown SchemeWidth;
        private System.Windows.Forms.Label l_X;
        private System.Windows.Forms.Label l_p_Length;
        private System.Windows.Forms.Label l_p_Diameter;
        private System.Windows.Forms.Label l_s_Density;
        private System.Windows.Forms.Label l_s_Viscosity;
        private System.Windows.Forms.Label l_s_InitPressure;
        private System.Windows.Forms.ComboBox Density_un;
        private System.Windows.Forms.ComboBox Viscosity_un;
        private System.Windows.Forms.ComboBox Pressure_un;
        private System.Windows.Forms.ComboBox Length_un;
        private System.Windows.Forms.ComboBox Diameter_un;
        private System.Windows.Forms.Button Apply_btn;
        private System.Windows.Forms.Button Cancel_btn;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button Okey_btn;
        private System.Windows.Forms.ComboBox Speed_un;
        private System.Windows.Forms.ComboBox Debit_un;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ComboBox Roughness_un;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox PressureLoss_un;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox Head_un;
        private System.Windows.Forms.Label l_s_Head;
    }
}
