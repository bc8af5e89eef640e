/*
 * Checks and stores an activation key for the application, with the check itself delegated to a
 * public static VerifKey method found by reflection in a separately loaded assembly. The static
 * constructor locates that method once per process. The window then splits the key into five
 * boxes, re-validates it on every edit, and on activation writes the hyphen-joined key to a shared
 * data file. The parameterless VerifKey reads that file back later to check the stored key.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using PelbeTro.Print.Core;

namespace PelbeTro.AldeTro
{
    public partial class SerialWindow : Window
    {
        /// <summary>
        /// Stays null when the assembly or a matching method is missing, which makes every key
        /// check return false.
        /// </summary>
        static private MethodInfo s_verifKey = null;

        static private string _serialFile = "";
        /// <summary>
        /// Built on first read and cached, with the empty string marking "not yet computed"; the
        /// path sits in the common application data folder, in a subfolder named after the
        /// application.
        /// </summary>
        static public string SerialFile
        {
            get
            {
                if (SerialWindow._serialFile.Length == 0)
                {
                    SerialWindow._serialFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Northwind Software\" + Infos.GetApplicationName() + @"\Serial.txt";
                }
                return SerialWindow._serialFile;
            }
        }

        /// <summary>
        /// True when a verifier method was found, whether or not a key has been saved.
        /// </summary>
        static public bool HasSerial
        {
            get
            {
                return SerialWindow.s_verifKey != null;
            }
        }

        static public bool VerifKey()
        {
            string key;

            if (Directory.Exists(Path.GetDirectoryName(SerialWindow.SerialFile)) && File.Exists(SerialWindow.SerialFile))
            {
                using (StreamReader sr = File.OpenText(SerialWindow.SerialFile))
                {
                    // Only the first line is checked, matching the single line that activate_Click
                    // writes.
                    key = sr.ReadLine();
                    return SerialWindow.VerifKey(key);
                }
            }
            else
            {
                return false;
            }
        }
        static private bool VerifKey(string key)
        {
            if (SerialWindow.s_verifKey != null)
            {
                // The invoked method must accept one string and return a bool, or the call or cast
                // throws.
                if ((bool)SerialWindow.s_verifKey.Invoke(null, new object[] { key }))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Loading and scanning errors are swallowed, so a missing or broken assembly leaves the
        /// verifier null instead of failing the type's initialisation.
        /// </summary>
        static SerialWindow()
        {
            try
            {
                Assembly asm = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelbeTro.HardKey.dll"));
                if (asm != null)
                {
                    foreach (Type t in asm.GetTypes())
                    {
                        try
                        {
                            // Each type that lacks the method sets the field back to null, so only
                            // a type that has it leaves it set when the loop stops.
                            SerialWindow.s_verifKey = t.GetMethod("VerifKey", BindingFlags.Static | BindingFlags.Public);
                            if (SerialWindow.s_verifKey != null)
                            {
                                break;
                            }
                        }
                        catch (Exception)
                        {
                            // n'importe pas !
                        }
                    }
                }
            }
            catch (Exception)
            {
                // n'importe pas !
            }
        }




        public SerialWindow()
        {
            this.InitializeComponent();
        }




        /// <summary>
        /// For example, five 5-character parts join into one 29-character key of the form
        /// XXXXX-XXXXX-XXXXX-XXXXX-XXXXX; any part of another length fails without calling the
        /// verifier.
        /// </summary>
        private bool VerifKey(string a, string b, string c, string d, string e)
        {
            if (a.Length == 5 && b.Length == 5 && c.Length == 5 && d.Length == 5 && e.Length == 5)
            {
                return VerifKey(a + "-" + b + "-" + c + "-" + d + "-" + e);
            }
            return false;
        }




        private void key_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            // Focus moves forward only when a box holds exactly five characters; key5 has no next
            // box.
            if (t.Text.Length == 5)
            {
                TextBox n = null;
                if (t == this.key1) n = this.key2;
                if (t == this.key2) n = this.key3;
                if (t == this.key3) n = this.key4;
                if (t == this.key4) n = this.key5;
                if (n != null)
                {
                    n.Focus();
                    n.SelectAll();
                }
            }
            // Activation is enabled only while the full joined key passes the verifier.
            this.activate.IsEnabled = this.VerifKey(this.key1.Text, this.key2.Text, this.key3.Text, this.key4.Text, this.key5.Text);
        }




        private void activate_Click(object sender, RoutedEventArgs e)
        {
            if (this.VerifKey(this.key1.Text, this.key2.Text, this.key3.Text, this.key4.Text, this.key5.Text))
            {
                if (!Directory.Exists(Path.GetDirectoryName(SerialWindow.SerialFile)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(SerialWindow.SerialFile));
                }
                // Any earlier key is removed so the file holds only the new key.
                if (File.Exists(SerialWindow.SerialFile))
                {
                    File.Delete(SerialWindow.SerialFile);
                }
                using (StreamWriter sw = File.CreateText(SerialWindow.SerialFile))
                {
                    sw.WriteLine(this.key1.Text + "-" + this.key2.Text + "-" + this.key3.Text + "-" + this.key4.Text + "-" + this.key5.Text);
                }
                // Setting DialogResult closes the dialog and reports success to the caller;
                // try_Click reports false the same way.
                this.DialogResult = true;
            }
        }




        private void try_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }




        /// <summary>
        /// Failures during shutdown are ignored.
        /// </summary>
        private void exit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Application.Current.Shutdown();
            }
            catch (Exception)
            {
                // n'importe pas !
            }
        }
    }
}
