/*
 * Shows a message-box-style overlay inside the main window, with up to three buttons, an optional
 * system icon, and text shown either in a text block or in a text box. A static Show overload
 * builds an instance. Its private constructor runs InitializeComponent and maps the
 * MessageBoxButton value onto three button slots, and the public constructors then set message,
 * title, icon and default button. Clicking a button records that slot's MessageBoxResult and an
 * OverlayResult, then closes the overlay, and the callback given to Show receives MessageResult.
 * Each property setter returns early when the value is unchanged and otherwise raises
 * OnPropertyChanged.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using DrabetecTools;
using ODB_UI.Finestres;
using DrabetecTools_UI.Overlays;
using System.Windows.Threading;
using Microsoft.Win32;

namespace ODB_UI.Overlays
{
    public partial class MessageOverlay : OverlayBase
    {
        /// <summary>
        /// Starting values for the three button slots, numbered like button1 to button3 and the
        /// OnButtonClicked handlers. FromMessageBoxFlags overwrites only the slots a layout uses,
        /// so a hidden slot can keep these placeholders.
        /// </summary>
        private string buttonText1 = "Button 1";
        private string buttonText2 = "Button 2";
        private string buttonText3 = "Button 3";
        private bool buttonVisible1 = true;
        private bool buttonVisible2 = true;
        private bool buttonVisible3 = true;
        private MessageBoxResult buttonResult1 = MessageBoxResult.OK;
        private MessageBoxResult buttonResult2 = MessageBoxResult.No;
        private MessageBoxResult buttonResult3 = MessageBoxResult.Cancel;

        public string ButtonText1
        {
            get { return buttonText1; }
            set
            {
                if (value == buttonText1)
                    return;
                buttonText1 = value;
                OnPropertyChanged(nameof(ButtonText1));
            }
        }

        public string ButtonText2
        {
            get { return buttonText2; }
            set
            {
                if (value == buttonText2)
                    return;
                buttonText2 = value;
                OnPropertyChanged(nameof(ButtonText2));
            }
        }

        public string ButtonText3
        {
            get { return buttonText3; }
            set
            {
                if (value == buttonText3)
                    return;
                buttonText3 = value;
                OnPropertyChanged(nameof(ButtonText3));
            }
        }

        public bool ButtonVisible1
        {
            get { return buttonVisible1; }
            set
            {
                if (value.Equals(buttonVisible1))
                    return;
                buttonVisible1 = value;
                OnPropertyChanged(nameof(ButtonVisible1));
            }
        }

        public bool ButtonVisible2
        {
            get { return buttonVisible2; }
            set
            {
                if (value.Equals(buttonVisible2))
                    return;
                buttonVisible2 = value;
                OnPropertyChanged(nameof(ButtonVisible2));
            }
        }

        public bool ButtonVisible3
        {
            get { return buttonVisible3; }
            set
            {
                if (value.Equals(buttonVisible3))
                    return;
                buttonVisible3 = value;
                OnPropertyChanged(nameof(ButtonVisible3));
            }
        }

        public MessageBoxResult ButtonResult1
        {
            get { return buttonResult1; }
            set
            {
                if (value == buttonResult1)
                    return;
                buttonResult1 = value;
                OnPropertyChanged(nameof(ButtonResult1));
            }
        }

        public MessageBoxResult ButtonResult2
        {
            get { return buttonResult2; }
            set
            {
                if (value == buttonResult2)
                    return;
                buttonResult2 = value;
                OnPropertyChanged(nameof(ButtonResult2));
            }
        }

        public MessageBoxResult ButtonResult3
        {
            get { return buttonResult3; }
            set
            {
                if (value == buttonResult3)
                    return;
                buttonResult3 = value;
                OnPropertyChanged(nameof(ButtonResult3));
            }
        }

        /// <summary>
        /// Set only by the click handlers, so before any click it holds default(MessageBoxResult),
        /// which is None.
        /// </summary>
        public MessageBoxResult MessageResult { get; private set; }
        private string message;
        public string Message
        {
            get { return message; }
            set
            {
                if (value == message)
                    return;
                message = value;
                OnPropertyChanged(nameof(Message));
            }
        }
        private TextAlignment textAlignment;
        public TextAlignment TextAlignment
        {
            get { return textAlignment; }
            set
            {
                if (value == textAlignment)
                    return;
                textAlignment = value;
                OnPropertyChanged(nameof(TextAlignment));
            }
        }
        private int defaultButtonIndex;
        /// <summary>
        /// Value 0 clears IsDefault on all three buttons, and 1 to 3 makes exactly that button the
        /// default one that Enter activates. Any other value throws ArgumentOutOfRangeException
        /// before the field changes. The setter touches button1 to button3 directly, so it can only
        /// run after InitializeComponent.
        /// </summary>
        public int DefaultButtonIndex
        {
            get { return defaultButtonIndex; }
            set
            {
                if (value == defaultButtonIndex)
                    return;
                switch (value)
                {
                    case 0:
                        button1.IsDefault = false;
                        button2.IsDefault = false;
                        button3.IsDefault = false;
                        break;

                    case 1:
                        button1.IsDefault = true;
                        button2.IsDefault = false;
                        button3.IsDefault = false;
                        break;

                    case 2:
                        button1.IsDefault = false;
                        button2.IsDefault = true;
                        button3.IsDefault = false;
                        break;

                    case 3:
                        button1.IsDefault = false;
                        button2.IsDefault = false;
                        button3.IsDefault = true;
                        break;

                    default: throw new ArgumentOutOfRangeException(nameof(value));
                }
                defaultButtonIndex = value;
                OnPropertyChanged(nameof(DefaultButtonIndex));
            }
        }
        private MessageBoxImage image;
        public MessageBoxImage Image
        {
            get { return image; }
            set
            {
                if (value == image)
                    return;
                // Only the four listed kinds load a SystemIcons icon. None and any other value
                // keep whatever MessageIcon already holds. WPF's MessageBoxImage gives Hand and
                // Stop the value of Error, Warning that of Exclamation and Information that of
                // Asterisk. Those names therefore land in these cases too, so
                // MessageBoxImage.Warning shows SystemIcons.Warning.
                switch (value)
                {
                    case MessageBoxImage.None:
                        break;
                    case MessageBoxImage.Error:
                        MessageIcon = SystemIcons.Error;
                        break;
                    case MessageBoxImage.Question:
                        MessageIcon = SystemIcons.Question;
                        break;
                    case MessageBoxImage.Exclamation:
                        MessageIcon = SystemIcons.Warning;
                        break;
                    case MessageBoxImage.Asterisk:
                        MessageIcon = SystemIcons.Information;
                        break;
                    default:
                        break;
                }
                image = value;
                OnPropertyChanged(nameof(Image));
            }
        }
        private Icon messageIcon;

        public Icon MessageIcon
        {
            get { return messageIcon; }
            set
            {
                if (Equals(value, messageIcon))
                    return;
                messageIcon = value;
                OnPropertyChanged(nameof(MessageIcon));
                // HasIcon is computed from MessageIcon and has no setter of its own, so its change
                // is announced here for bindings.
                OnPropertyChanged(nameof(HasIcon));
            }
        }
        public bool HasIcon { get { return MessageIcon != null; } }

        /// <summary>
        /// InitializeComponent runs before anything else because the chaining constructors then use
        /// button1 to button3 through DefaultButtonIndex, and lblTextBlock and lblTextBox directly.
        /// </summary>
        private MessageOverlay(MessageBoxButton buttons)
        {
            InitializeComponent();
            FromMessageBoxFlags(buttons);
        }

        /// <summary>
        /// The parameterless path defaults to a single OK button.
        /// </summary>
        private MessageOverlay() : this(MessageBoxButton.OK)
        {
        }

        public MessageOverlay(string message)
            : this()
        {
            this.Message = message;
        }

        public MessageOverlay(string message, string title)
            : this()
        {
            this.Message = message;
            this.Title = title;
        }

        public MessageOverlay(string message, string title, MessageBoxButton buttons)
            : this(buttons)
        {
            this.Message = message;
            this.Title = title;
        }

        public MessageOverlay(string message, string title, MessageBoxButton buttons, MessageBoxImage image)
            : this(buttons)
        {
            this.Message = message;
            this.Title = title;
            this.Image = image;
        }

        public MessageOverlay(string message, string title, MessageBoxButton buttons, MessageBoxImage image, bool textbox)
            : this(buttons)
        {
            this.Message = message;
            this.Title = title;
            this.Image = image;
            // With textbox true the message appears in lblTextBox and lblTextBlock is hidden.
            // Hidden, unlike Collapsed, still reserves the text block's layout space.
            if (textbox)
            {
                lblTextBlock.Visibility = Visibility.Hidden;
                lblTextBox.Visibility = Visibility.Visible;
            }
        }

        public MessageOverlay(string message, string title, MessageBoxButton buttons, MessageBoxImage image, MessageBoxResult defaultResult)
            : this(buttons)
        {
            this.Message = message;
            this.Title = title;
            this.Image = image;
            // Maps the requested default result onto the slot layout used by FromMessageBoxFlags:
            // OK and Yes are slot 1, No is slot 2 and Cancel is slot 3. For example, YesNoCancel
            // with Cancel gives index 3, so button3 becomes the default, and None gives 0, leaving
            // no default button.
            switch (defaultResult)
            {
                case MessageBoxResult.None:
                    DefaultButtonIndex = 0;
                    break;

                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    DefaultButtonIndex = 1;
                    break;

                case MessageBoxResult.No:
                    DefaultButtonIndex = 2;
                    break;

                case MessageBoxResult.Cancel:
                    DefaultButtonIndex = 3;
                    break;
            }
        }

        /// <summary>
        /// Fills the button slots for a MessageBoxButton value, passing labels through L10n.T.
        /// Cancel always sits in slot 3 and No in slot 2, so OKCancel uses slots 1 and 3 and hides
        /// slot 2. A value not listed leaves the field defaults, with all three placeholder buttons
        /// visible.
        /// </summary>
        private void FromMessageBoxFlags(MessageBoxButton btn)
        {
            switch (btn)
            {
                case MessageBoxButton.OK:
                    // Every case sets the text, result and visibility of each slot it shows, and
                    // only the visibility of each slot it hides.
                    ButtonText1 = L10n.T("Acceptar");
                    ButtonResult1 = MessageBoxResult.OK;
                    ButtonVisible1 = true;
                    ButtonVisible2 = false;
                    ButtonVisible3 = false;
                    break;
                case MessageBoxButton.OKCancel:
                    ButtonText1 = L10n.T("Acceptar");
                    ButtonResult1 = MessageBoxResult.OK;
                    ButtonVisible1 = true;
                    ButtonVisible2 = false;
                    ButtonText3 = L10n.T("Cancel·lar");
                    ButtonResult3 = MessageBoxResult.Cancel;
                    ButtonVisible3 = true;
                    break;
                case MessageBoxButton.YesNo:
                    ButtonText1 = L10n.T("Si");
                    ButtonResult1 = MessageBoxResult.Yes;
                    ButtonVisible1 = true;
                    ButtonText2 = L10n.T("No");
                    ButtonResult2 = MessageBoxResult.No;
                    ButtonVisible2 = true;
                    ButtonVisible3 = false;
                    break;
                case MessageBoxButton.YesNoCancel:
                    ButtonText1 = L10n.T("Si");
                    ButtonResult1 = MessageBoxResult.Yes;
                    ButtonVisible1 = true;
                    ButtonText2 = L10n.T("No");
                    ButtonResult2 = MessageBoxResult.No;
                    ButtonVisible2 = true;
                    ButtonText3 = L10n.T("Cancel·lar");
                    ButtonResult3 = MessageBoxResult.Cancel;
                    ButtonVisible3 = true;
                    break;
            }
        }

        /// <summary>
        /// Each handler sets OverlayResult (true, false and null for slots 1, 2 and 3) and
        /// MessageResult before Close. Anything that reads them after closing, including the
        /// callback registered in ShowOverlay, therefore sees this button's values.
        /// </summary>
        private void OnButtonClicked1(object sender, RoutedEventArgs e)
        {
            OverlayResult = true;
            MessageResult = ButtonResult1;
            Close();
        }

        private void OnButtonClicked2(object sender, RoutedEventArgs e)
        {
            OverlayResult = false;
            MessageResult = ButtonResult2;
            Close();
        }

        private void OnButtonClicked3(object sender, RoutedEventArgs e)
        {
            OverlayResult = null;
            MessageResult = ButtonResult3;
            Close();
        }
        /// <summary>
        /// Hands this overlay to the main window. The registered callback ignores both of its
        /// arguments and passes MessageResult to result, which may be null.
        /// </summary>
        private void ShowOverlay(Action<MessageBoxResult> result)
        {
            MainWindow.Instancia.ShowOverlay(this, (s, r) => { result?.Invoke(MessageResult); });
        }

        /// <summary>
        /// Each Show overload builds the overlay, shows it, and disposes it when the using block
        /// ends, that is, once MainWindow.Instancia.ShowOverlay returns.
        /// </summary>
        public static void Show(string message, Action<MessageBoxResult> result)
        {
            using (MessageOverlay overlay = new MessageOverlay(message))
                overlay.ShowOverlay(result);
        }

        public static void Show(string message, string title, Action<MessageBoxResult> result)
        {
            using (MessageOverlay overlay = new MessageOverlay(message, title))
                overlay.ShowOverlay(result);
        }
        public static void Show(string message, string title, TextAlignment textAlignment, Action<MessageBoxResult> result)
        {
            // The object initializer sets TextAlignment after the constructor has finished,
            // overriding the field's default of TextAlignment's zero value.
            using (MessageOverlay overlay = new MessageOverlay(message, title)
            {
                TextAlignment = textAlignment
            })
                overlay.ShowOverlay(result);
        }

        public static void Show(string message, string title, MessageBoxButton buttons, Action<MessageBoxResult> result)
        {
            using (MessageOverlay overlay = new MessageOverlay(message, title, buttons))
                overlay.ShowOverlay(result);
        }

        public static void Show(string message, string title, MessageBoxButton buttons, MessageBoxImage image, Action<MessageBoxResult> result)
        {
            using (MessageOverlay overlay = new MessageOverlay(message, title, buttons, image))
                overlay.ShowOverlay(result);
        }
        public static void Show(string message, string title, MessageBoxButton buttons, MessageBoxImage image, TextAlignment textAlignment, Action<MessageBoxResult> result)
        {
            using (MessageOverlay overlay = new MessageOverlay(message, title, buttons, image)
            {
                TextAlignment = textAlignment
            })
                overlay.ShowOverlay(result);
        }

        /// <summary>
        /// The only overload that sets a default button, through the defaultResult mapping in its
        /// constructor.
        /// </summary>
        public static void Show(string message, string title, MessageBoxButton buttons, MessageBoxImage image, MessageBoxResult defaultResult, Action<MessageBoxResult> result)
        {
            using (MessageOverlay overlay = new MessageOverlay(message, title, buttons, image, defaultResult))
                overlay.ShowOverlay(result);
        }
        /// <summary>
        /// Combines the text-box display with a custom alignment. DefaultButtonIndex is not set on
        /// this path.
        /// </summary>
        public static void Show(string message, string title, MessageBoxButton buttons, MessageBoxImage image, TextAlignment textAlignment, bool textbox, Action<MessageBoxResult> result)
        {
            using (MessageOverlay overlay = new MessageOverlay(message, title, buttons, image, textbox)
            {
                TextAlignment = textAlignment
            })
                overlay.ShowOverlay(result);
        }
    }
}
