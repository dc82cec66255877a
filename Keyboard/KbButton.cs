/*
 * Implements one key of the on-screen keyboard, which sends its VirtualKey through InputSimulator
 * when clicked and can repeat while held. Shift, AltGr and Caps Lock live in static fields that
 * every KbButton shares, so one press changes the state for all keys. Press flips that state,
 * SetShift and SetAltGr also hold or release the real modifier keys, and RefreshAll then has each
 * loaded button show its matching caption. A button joins the shared LoadedButtons list when it
 * loads and leaves it when it unloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WindowsInput;

namespace Keyboard
{
    /// <summary>
    ///     A key of the on-screen keyboard. Pressing it types its VirtualKey through WindowsInput.
    ///     Shift and AltGr latch until the next key (Ctrl+Alt for AltGr), Caps Lock toggles; all
    ///     the keys on screen then show their shift (or AltGr) captions.
    /// </summary>
    public class KbButton : Button
    {
        /// <summary>
        /// Buttons now on screen. RefreshAll walks this list, so a button that has not loaded, or
        /// has unloaded, keeps its captions until it loads again.
        /// </summary>
        private static readonly List<KbButton> LoadedButtons = new List<KbButton>();
        /// <summary>
        /// These latched modifier states are shared by every key. _capsRead makes the Caps Lock
        /// read in KbButton_Loaded happen only once.
        /// </summary>
        private static bool _shiftPressed;
        private static bool _altGrPressed;
        private static bool _capsOn;
        private static bool _capsRead;

        /// <summary>
        /// Drives auto-repeat for Repeat keys: the first tick comes after 500 ms, then one every 60
        /// ms while the key stays pressed.
        /// </summary>
        private readonly DispatcherTimer _repeatTimer;

        public KbButton()
        {
            // Keys never take keyboard focus, so the text box that had the focus keeps receiving
            // the simulated keystrokes.
            Focusable = false;
            IsTabStop = false;
            _repeatTimer = new DispatcherTimer();
            _repeatTimer.Tick += RepeatTimer_Tick;
            Loaded += KbButton_Loaded;
            Unloaded += KbButton_Unloaded;
        }

        #region Properties

        public static readonly DependencyProperty VirtualKeyProperty =
            DependencyProperty.Register("VirtualKey", typeof (VirtualKeyCode), typeof (KbButton),
                new PropertyMetadata(default(VirtualKeyCode)));

        public VirtualKeyCode VirtualKey
        {
            get { return (VirtualKeyCode) GetValue(VirtualKeyProperty); }
            set { SetValue(VirtualKeyProperty, value); }
        }

        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof (string), typeof (KbButton),
                new PropertyMetadata(null, OnCaptionChanged));

        public string Caption
        {
            get { return (string) GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public static readonly DependencyProperty ShiftCaptionProperty =
            DependencyProperty.Register("ShiftCaption", typeof (string), typeof (KbButton),
                new PropertyMetadata(null));

        public string ShiftCaption
        {
            get { return (string) GetValue(ShiftCaptionProperty); }
            set { SetValue(ShiftCaptionProperty, value); }
        }

        public static readonly DependencyProperty AltCaptionProperty =
            DependencyProperty.Register("AltCaption", typeof (string), typeof (KbButton),
                new PropertyMetadata(null, OnCaptionChanged));

        public string AltCaption
        {
            get { return (string) GetValue(AltCaptionProperty); }
            set { SetValue(AltCaptionProperty, value); }
        }

        public static readonly DependencyProperty CapsLikeShiftProperty =
            DependencyProperty.Register("CapsLikeShift", typeof (bool), typeof (KbButton),
                new PropertyMetadata(false));

        /// <summary>Caps Lock shows (and types) this key's shift caption, as it does for letters.</summary>
        public bool CapsLikeShift
        {
            get { return (bool) GetValue(CapsLikeShiftProperty); }
            set { SetValue(CapsLikeShiftProperty, value); }
        }

        public static readonly DependencyProperty RepeatProperty =
            DependencyProperty.Register("Repeat", typeof (bool), typeof (KbButton),
                new PropertyMetadata(false, OnRepeatChanged));

        /// <summary>A key that types a character: it types on press and repeats while held.</summary>
        public bool Repeat
        {
            get { return (bool) GetValue(RepeatProperty); }
            set { SetValue(RepeatProperty, value); }
        }

        /// <summary>Whether Caption and ShiftCaption are swapped (the shift captions are shown).</summary>
        public bool Switched { get; private set; }

        public static bool IsAltGrPressed
        {
            get { return _altGrPressed; }
        }

        public static bool IsShiftPressed
        {
            get { return _shiftPressed; }
        }

        #endregion

        /// <summary>Swaps Caption and ShiftCaption.</summary>
        public void Switch()
        {
            var caption = Caption;
            Caption = ShiftCaption;
            ShiftCaption = caption;
            Switched = !Switched;
        }

        protected override void OnClick()
        {
            base.OnClick();
            Press();
        }

        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);
            if (Repeat && IsPressed)
            {
                // For a held Repeat key, the click has already typed once on press and the first
                // repeat waits 500 ms. Held for 1 s, it types at 0 ms and then at about 500, 560,
                // ... 980 ms, ten characters in all.
                _repeatTimer.Interval = TimeSpan.FromMilliseconds(500);
                _repeatTimer.Start();
            }
            else
            {
                _repeatTimer.Stop();
            }
        }

        private void RepeatTimer_Tick(object sender, EventArgs e)
        {
            if (!IsPressed)
            {
                _repeatTimer.Stop();
                return;
            }
            _repeatTimer.Interval = TimeSpan.FromMilliseconds(60);
            Press();
        }

        private void Press()
        {
            switch (VirtualKey)
            {
                // Shift keys toggle a latch instead of typing. The first press holds left Shift
                // down and the next press releases it; right Alt does the same for AltGr.
                case VirtualKeyCode.SHIFT:
                case VirtualKeyCode.LSHIFT:
                case VirtualKeyCode.RSHIFT:
                    SetShift(!_shiftPressed);
                    break;
                case VirtualKeyCode.RMENU:
                    SetAltGr(!_altGrPressed);
                    break;
                case VirtualKeyCode.CAPITAL:
                    // Caps Lock is sent as a real key press and mirrored in _capsOn, which only
                    // changes the captions of CapsLikeShift keys.
                    InputSimulator.SimulateKeyPress(VirtualKeyCode.CAPITAL);
                    _capsOn = !_capsOn;
                    RefreshAll();
                    break;
                default:
                    // Any other key is typed while the latched modifiers are still down, so a
                    // latched Shift followed by A gives an upper-case A. The latches are then
                    // released, which makes them one-shot.
                    InputSimulator.SimulateKeyPress(VirtualKey);
                    if (_shiftPressed) SetShift(false);
                    if (_altGrPressed) SetAltGr(false);
                    break;
            }
        }

        private static void SetShift(bool pressed)
        {
            if (pressed) InputSimulator.SimulateKeyDown(VirtualKeyCode.LSHIFT);
            else InputSimulator.SimulateKeyUp(VirtualKeyCode.LSHIFT);
            _shiftPressed = pressed;
            RefreshAll();
        }

        private static void SetAltGr(bool pressed)
        {
            // AltGr reaches Windows as Ctrl + right Alt.
            if (pressed)
            {
                // Ctrl goes down before right Alt and comes up after it, so the release mirrors
                // the press order.
                InputSimulator.SimulateKeyDown(VirtualKeyCode.LCONTROL);
                InputSimulator.SimulateKeyDown(VirtualKeyCode.RMENU);
            }
            else
            {
                InputSimulator.SimulateKeyUp(VirtualKeyCode.RMENU);
                InputSimulator.SimulateKeyUp(VirtualKeyCode.LCONTROL);
            }
            _altGrPressed = pressed;
            RefreshAll();
        }

        private static void RefreshAll()
        {
            // A copy is iterated so that the list can change during the loop.
            foreach (var button in LoadedButtons.ToList())
            {
                button.Refresh();
            }
        }

        /// <summary>Shows the captions that the shift, caps and AltGr state ask for.</summary>
        private void Refresh()
        {
            // Shift flips the caption, and Caps Lock flips it again on CapsLikeShift keys. With
            // Shift off and Caps on, a letter gets false ^ true = true and shows its shift
            // caption; with both on it shows the plain one.
            var shifted = _shiftPressed ^ (_capsOn && CapsLikeShift);
            // The swap happens only when the shown state differs. A key with no ShiftCaption is
            // never switched into the shift state, so its Caption is not replaced by null, while a
            // switched key can always swap back.
            if (shifted != Switched && (Switched || ShiftCaption != null)) Switch();
            UpdateContent();
        }

        private void UpdateContent()
        {
            // A key given only a Content keeps it.
            if (Caption == null && AltCaption == null) return;
            // AltGr wins when the key has a non-empty AltCaption. Otherwise the current Caption is
            // shown, which is already the shift caption when the key is switched.
            Content = _altGrPressed && !string.IsNullOrEmpty(AltCaption) ? AltCaption : Caption;
        }

        /// <summary>
        /// Changes to Caption and AltCaption, including those made by Switch, update Content at
        /// once; ShiftCaption changes do not.
        /// </summary>
        private static void OnCaptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((KbButton) d).UpdateContent();
        }

        /// <summary>
        /// Repeat keys click on press, so they type at once and the repeat timer starts at the same
        /// moment. Other keys click on release.
        /// </summary>
        private static void OnRepeatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((KbButton) d).ClickMode = (bool) e.NewValue ? ClickMode.Press : ClickMode.Release;
        }

        private void KbButton_Loaded(object sender, RoutedEventArgs e)
        {
            // The first button to load reads the real Caps Lock state. If that read throws,
            // _capsOn keeps its current value.
            if (!_capsRead)
            {
                _capsRead = true;
                try
                {
                    _capsOn = InputSimulator.IsTogglingKeyInEffect(VirtualKeyCode.CAPITAL);
                }
                catch (Exception)
                {
                }
            }
            if (!LoadedButtons.Contains(this)) LoadedButtons.Add(this);
            // Shows the captions for the current shared state, which may have changed while this
            // button was unloaded.
            Refresh();
        }

        private void KbButton_Unloaded(object sender, RoutedEventArgs e)
        {
            // An unloaded key stops repeating and no longer takes part in RefreshAll.
            _repeatTimer.Stop();
            LoadedButtons.Remove(this);
        }
    }
}
