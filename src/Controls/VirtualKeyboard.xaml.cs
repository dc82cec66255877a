/*
 * An on-screen keyboard whose KbButton captions follow the current Windows input language. The
 * constructor loads the mapping XML for the active language and fills the language combo box from
 * Host.InputLanguages. It also keeps the two in step both ways: picking an item sets
 * InputLanguageManager's language, and a language change reloads the XML and reselects the
 * matching item. Buttons are found by walking the logical tree, and the Win32 imports turn keys
 * into characters for GetCharFromKey. GenerateXML types keys through simulated input to capture
 * plain, Shift and AltGr output as mapping text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using Keyboard;
using PanaceaLib;
using PanaceaLib.Controls;
using WindowsInput;
using Application = System.Windows.Forms.Application;

namespace Panacea.Controls
{
    /// <summary>
    ///     Logica achter het virtuele toetsenbord
    /// </summary>
    public partial class VirtualKeyboard
    {
        /// <summary>
        /// These are the translation modes passed to MapVirtualKey. Only MAPVK_VK_TO_VSC is used
        /// here, to get a scan code from a virtual key.
        /// </summary>
        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x0,
            MAPVK_VSC_TO_VK = 0x1,
            MAPVK_VK_TO_CHAR = 0x2,
            MAPVK_VSC_TO_VK_EX = 0x3,
        }

        public VirtualKeyboard()
        {
            InitializeComponent();
            // When the host's language list changes, the combo items are rebuilt. This handler is
            // attached even in design mode, unlike the handlers below.
            Host.InputLanguageChanged += (sender, args) => { SetLanguages(Host.InputLanguages); };
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Picking an item switches the system input language. The InputLanguageChanged
                // event that follows then reloads the mappings.
                languages.SelectionChanged += (oo, ee) =>
                {
                    /* HACK */
                    if (KbButton.IsAltGrPressed)
                    {
                        // While AltGr is latched, its right Alt and left Control keys are released
                        // first, so the modifiers are not left held down across the switch.
                        WindowsInput.InputSimulator.SimulateKeyUp(WindowsInput.VirtualKeyCode.RMENU);
                        WindowsInput.InputSimulator.SimulateKeyUp(WindowsInput.VirtualKeyCode.LCONTROL);
                    }
                    try
                    {
                        // Each item's Tag holds its CultureInfo. A null selection, which happens
                        // when SetLanguages clears the items, throws here and is ignored.
                        InputLanguageManager.Current.CurrentInputLanguage = (CultureInfo) ((ComboBoxItem) languages.SelectedItem).Tag;
                    }
                    catch (Exception)
                    {
                    }
                };
                try
                {
                    // Loads the mappings for the language active at construction. If this throws,
                    // the event subscription and the first SetLanguages call are skipped as well.
                    LoadXml();
                    InputLanguageManager.Current.InputLanguageChanged += (oo, ee) =>
                    {
                        LoadXml();
                        // Reselects the item whose culture name matches the new language. If no
                        // item matches, the selection is left unchanged.
                        foreach (ComboBoxItem c in languages.Items)
                        {
                            if (InputLanguageManager.Current.CurrentInputLanguage.Name == ((CultureInfo) c.Tag).Name) languages.SelectedItem = c;
                        }
                    };
                    SetLanguages(Host.InputLanguages);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Rebuilds the combo box from the installed input languages whose culture name appears in
        /// info. Each item is labelled with its native name cut at the first parenthesis, so
        /// 'Nederlands (Nederland)' becomes 'Nederlands'. Installed languages that are not in info
        /// get no item.
        /// </summary>
        public void SetLanguages(ObservableCollection<CultureInfo> info)
        {
            languages.Items.Clear();
            var curs = new Dictionary<string, CultureInfo>();
            var others = new Dictionary<string, CultureInfo>();
            foreach (CultureInfo lang in InputLanguageManager.Current.AvailableInputLanguages)
            {
                if (info.Any(l => l.Name == lang.Name))
                {
                    languages.Items.Add(new ComboBoxItem {Content = lang.NativeName.Split('(')[0].Trim(), Tag = lang});
                    curs[lang.NativeName.Split('(')[0].Trim()] = lang;
                    // Count - 1 is the index of the item just added, so the current language ends
                    // up selected.
                    if (lang.Name == InputLanguageManager.Current.CurrentInputLanguage.Name) languages.SelectedIndex = languages.Items.Count - 1;
                }
                else others[lang.NativeName.Split('(')[0].Trim()] = lang;
            }
        }

        private void LoadXml()
        {
            // The file path is Resources\KeyboardMappings\ under Utils.Path(), followed by the
            // culture name and .xml, for example nl-NL.xml. A null result leaves every caption and
            // the AltGr key as they were.
            var maps = MappingsSerializer.Deserialize(Utils.Path() + @"Resources\KeyboardMappings\" + InputLanguageManager.Current.CurrentInputLanguage.Name + ".xml");

            if (maps == null) return;

            // The AltGr key is shown only for layouts whose mapping declares AltGr support.
            if (maps.SupportsAltGr)
            {
                altgr.Visibility = Visibility.Visible;
            }
            else
            {
                altgr.Visibility = Visibility.Collapsed;
            }


            foreach (var btn in GetLogicalChildCollection<KbButton>(this))
            {
                try
                {
                    // Mappings are matched on the name of the button's VirtualKey. Buttons with no
                    // matching entry keep their previous captions.
                    var map = maps.AllMappings.Where(a => a.Key == btn.VirtualKey.ToString()).FirstOrDefault();
                    if (map != null)
                    {
                        if (btn.Switched) btn.Switch();
                        btn.AltCaption = map.AltGrValue;
                        btn.CapsLikeShift = map.CapsLikeShift;
                        // An empty caption is never overwritten, so keys that show no caption stay
                        // blank.
                        if (btn.Caption != "")
                        {
                            btn.Caption = map.Value;
                        }
                        // A null ShiftValue keeps the existing shift caption, while AltCaption is
                        // assigned even when the mapping value is null.
                        if (map.ShiftValue != null) btn.ShiftCaption = map.ShiftValue;
                    }
                }
                catch
                {
                }
            }
        }

        private void KbButton_AccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {
        }

        /// <summary>
        /// Win32 call that translates a virtual key and scan code, under a 256-byte key state, into
        /// UTF-16 text written to pwszBuff. It returns the number of characters written, or -1 for
        /// a dead key.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ToUnicode(
            uint wVirtKey,
            uint wScanCode,
            byte[] lpKeyState,
            [Out] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff,
            int cchBuff,
            uint wFlags);

        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        /// <summary>
        /// Collects every T in the logical tree below parent, depth first and in tree order. The
        /// parent itself is not included.
        /// </summary>
        public static List<T> GetLogicalChildCollection<T>(object parent) where T : DependencyObject
        {
            var logicalCollection = new List<T>();
            GetLogicalChildCollection(parent as DependencyObject, logicalCollection);
            return logicalCollection;
        }

        /// <summary>
        /// Adds a temporary TextBox to grid and focuses it. For each KbButton with Repeat set, it
        /// types the key plain, with left Shift, and with right Alt plus left Control, so the OS
        /// layout writes the real characters between the attribute fragments appended as text. It
        /// returns the TextBox content.
        /// </summary>
        public string GenerateXML()
        {
            var mappings = new Mappings();
            var tb = new TextBox();
            grid.Children.Add(tb);
            tb.Focus();
            tb.AcceptsReturn = true;
            System.Windows.Input.Keyboard.Focus(tb);

            foreach (KbButton btn in GetLogicalChildCollection<KbButton>(this))
            {
                tb.Focus();
                if (btn.Repeat)
                {
                    var map = new Map();
                    tb.Text += "<add Key=\"" + btn.VirtualKey + "\" Caption=\"";
                    // The caret is moved to the end before each injected key, because assigning
                    // Text moves it away. Without this, the character would land before the
                    // fragment just appended.
                    tb.CaretIndex = tb.Text.Length;
                    WindowsInput.InputSimulator.SimulateKeyDown(btn.VirtualKey);
                    WindowsInput.InputSimulator.SimulateKeyUp(btn.VirtualKey);
                    // DoEvents lets the injected keystrokes reach the TextBox before the next
                    // fragment is appended after them.
                    Application.DoEvents();
                    tb.Text += "\" ShiftValue=\"";
                    tb.CaretIndex = tb.Text.Length;
                    tb.Focus();
                    WindowsInput.InputSimulator.SimulateKeyDown(WindowsInput.VirtualKeyCode.LSHIFT);
                    WindowsInput.InputSimulator.SimulateKeyDown(btn.VirtualKey);
                    WindowsInput.InputSimulator.SimulateKeyUp(btn.VirtualKey);
                    WindowsInput.InputSimulator.SimulateKeyUp(WindowsInput.VirtualKeyCode.LSHIFT);
                    Application.DoEvents();
                    tb.Text += "\" AltGrValue=\"";
                    tb.CaretIndex = tb.Text.Length;
                    tb.Focus();
                    // Right Alt together with left Control forms the AltGr combination, the same
                    // pair the language handler releases.
                    WindowsInput.InputSimulator.SimulateKeyDown(WindowsInput.VirtualKeyCode.RMENU);
                    WindowsInput.InputSimulator.SimulateKeyDown(WindowsInput.VirtualKeyCode.LCONTROL);
                    WindowsInput.InputSimulator.SimulateKeyDown(btn.VirtualKey);
                    WindowsInput.InputSimulator.SimulateKeyUp(btn.VirtualKey);
                    WindowsInput.InputSimulator.SimulateKeyUp(WindowsInput.VirtualKeyCode.RMENU);
                    WindowsInput.InputSimulator.SimulateKeyUp(WindowsInput.VirtualKeyCode.LCONTROL);
                    Application.DoEvents();
                    map.AltGrValue = tb.Text;
                    tb.Text += "\r\n";
                    tb.Focus();
                    tb.CaretIndex = tb.Text.Length;
                    mappings.AllMappings.Add(map);
                }
            }

            var ser = new XmlSerializer(typeof (Mappings));
            var sw = new StringWriter();
            ser.Serialize(sw, mappings);

            return tb.Text;
        }

        /// <summary>
        /// Recurses into every DependencyObject child, not only matches. This way T instances
        /// nested inside other elements are found too.
        /// </summary>
        private static void GetLogicalChildCollection<T>(DependencyObject parent, List<T> logicalCollection) where T : DependencyObject
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is DependencyObject)
                {
                    DependencyObject depChild = child as DependencyObject;
                    if (child is T)
                    {
                        logicalCollection.Add(child as T);
                    }
                    GetLogicalChildCollection(depChild, logicalCollection);
                }
            }
        }

        /// <summary>
        /// Lazily yields every T in the visual tree below depObj, depth first, with each match
        /// yielded before its own descendants. A null depObj yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T) child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Converts a WPF Key to the character it produces under the current keyboard state and
        /// layout. It goes from Key to virtual key, then to scan code, then through ToUnicode with
        /// a two-character buffer. It returns a space when ToUnicode reports a dead key (-1) or no
        /// translation (0). When two characters are written, only the first is returned.
        /// </summary>
        public static char GetCharFromKey(Key key)
        {
            char ch = ' ';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            var keyboardState = new byte[256];
            // Captures the current modifier and toggle state, so Shift or Caps Lock held at call
            // time changes the result.
            GetKeyboardState(keyboardState);

            uint scanCode = MapVirtualKey((uint) virtualKey, MapType.MAPVK_VK_TO_VSC);
            var stringBuilder = new StringBuilder(2);

            int result = ToUnicode((uint) virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            switch (result)
            {
                case -1:
                    break;
                case 0:
                    break;
                case 1:
                {
                    ch = stringBuilder[0];
                    break;
                }
                default:
                {
                    ch = stringBuilder[0];
                    break;
                }
            }
            return ch;
        }

        #region Events

        public event EventHandler Hide;

        #endregion

        /// <summary>
        /// This only notifies subscribers; the control itself does not change its visibility here.
        /// </summary>
        private void btnHide_Click(object sender, RoutedEventArgs e)
        {
            if (Hide != null)
                Hide(this, null);
        }
    }
}
