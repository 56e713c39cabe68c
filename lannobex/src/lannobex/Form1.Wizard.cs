/*
 * Wizard handlers switch tab pages, and the finishing handler copies the wizard's text, check box
 * and combo box values onto paired main-form controls, hides the tab control and calls save_to_hw.
 * Dispose runs qt only when disposing managed resources.
 */
using System;
using System.Windows.Forms;

namespace lannobex
{
    public partial class Form1 : Form
    {
        private void button19_Click(object sender, EventArgs e)
        {
            // SelectedIndex is zero-based, so 3 shows the fourth page.
            tabControl1.SelectedIndex = 3;
        }

        private void button22_Click(object sender, EventArgs e)
        {
            tabControl1.SelectedIndex = 4;
        }

        private void button12_Click(object sender, EventArgs e)
        {
            // Each wizard control is copied onto its paired main control before save_to_hw runs.
            textBox1.Text = textBox19.Text;
            checkBox7.Checked = checkBox21.Checked;
            checkBox9.Checked = checkBox13.Checked;
            checkBox10.Checked = checkBox20.Checked;
            checkBox11.Checked = checkBox6.Checked;
            checkBox12.Checked = checkBox8.Checked;
            comboBox1.SelectedIndex = comboBox12.SelectedIndex;
            checkBox16.Checked = checkBox22.Checked;
            checkBox17.Checked = checkBox23.Checked;
            tabControl1.SendToBack();
            tabControl1.Visible = false;
            save_to_hw();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
              // The finally block keeps base.Dispose running even if qt throws.
              try {qt();}
              finally {base.Dispose(disposing);}
            }
            else {
              base.Dispose(disposing);
            }
        }
    }
}
