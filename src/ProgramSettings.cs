/*
 * Lets the user choose the default units and the default scheme field size kept in
 * Settings.Default. On load the stored strings are copied into the controls; OK, Apply and Enter
 * copy them back, save, and tell the main window's context that all properties changed. Any edit
 * re-enables Apply, and a save disables it again. Escape and Cancel close without saving, so only
 * values already applied are kept.
 */
using Stokes.Properties;
using System;
using System.Windows.Forms;

namespace Stokes
{
    public partial class ProgramSettings : Form
    {
        public ProgramSettings()
        {
            InitializeComponent();
        }

        // Сохранение настроек программы
        void Save_par()
        {
            // Units are stored as the combo box text, so a typed value that is not in the list is
            // saved as it is.
            Settings.Default.un_Length = Length_un.Text;
            Settings.Default.un_Diameter = Diameter_un.Text;
            Settings.Default.un_Speed = Speed_un.Text;

            Settings.Default.un_Roughness = Roughness_un.Text;
            Settings.Default.un_PressureLoss = PressureLoss_un.Text;

            Settings.Default.un_Density = Density_un.Text;
            Settings.Default.un_Viscosity = Viscosity_un.Text;
            Settings.Default.un_Debit = Debit_un.Text;
            Settings.Default.un_Pressure = Pressure_un.Text;
            Settings.Default.un_Head = Head_un.Text;

            Settings.Default.SchemeWidth = decimal.Parse(SchemeWidth.Text);
            Settings.Default.SchemeHeight = decimal.Parse(SchemeHeight.Text);
            Settings.Default.Save();
            refreshMainWindow();
        }

        // Параметры из объектов
        void ParamToObj()
        {
            // Assigning Text raises TextChanged_ctr whenever the stored value differs from the
            // designer default, which can leave Apply enabled right after loading.
            Length_un.Text = Properties.Settings.Default.un_Length;
            Diameter_un.Text = Properties.Settings.Default.un_Diameter;
            Speed_un.Text = Properties.Settings.Default.un_Speed;

            Roughness_un.Text = Properties.Settings.Default.un_Roughness;
            PressureLoss_un.Text = Properties.Settings.Default.un_PressureLoss;

            Density_un.Text = Properties.Settings.Default.un_Density;
            Viscosity_un.Text = Properties.Settings.Default.un_Viscosity;
            Debit_un.Text = Properties.Settings.Default.un_Debit;
            Pressure_un.Text = Properties.Settings.Default.un_Pressure;
            Head_un.Text = Properties.Settings.Default.un_Head;

            SchemeWidth.Text = Settings.Default.SchemeWidth.ToString();
            SchemeHeight.Text = Settings.Default.SchemeHeight.ToString();
        }

        void ProgramSettings_Load(object sender, EventArgs e)
        {
            Length_un.Focus();
            ParamToObj();
        }

        void refreshMainWindow()
        {
            MainWindow.context.RaiseAllPropertiesChanged();
        }

        // Обработка кнопок -----------------------------------------------------------------------------------------
        // обработка кнопки "Ок"
        void Okey_btn_Click(object sender, EventArgs e)
        {
            Save_par();
            Close();
        }

        // обработка кнопки "Применить"
        void Apply_btn_Click(object sender, EventArgs e)
        {
            Save_par();
            // Apply stays disabled until an edit in any unit box or size field calls
            // TextChanged_ctr.
            Apply_btn.Enabled = false;
        }

        void TextChanged_ctr(object sender, EventArgs e)

        {
            Apply_btn.Enabled = true;
        }

        /// <summary>
        /// The form has KeyPreview set, so it sees keys released in any child control; Enter saves
        /// and closes like OK.
        /// </summary>
        private void Cancel_Esc(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
            else if (e.KeyCode == Keys.Enter)
            {
                Save_par();
                Close();
            }
        }

        /// <summary>
        /// This handler is wired to both the form and PanelBox; only a click on the panel moves
        /// focus away from the current control.
        /// </summary>
        private void ProgramSettings_MouseClick(object sender, MouseEventArgs e)
        {
            if (sender.Equals(PanelBox))
            {
                PanelBox.Focus();
            }
        }
    }
}
