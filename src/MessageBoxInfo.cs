/*
 * Holds the bindable content and layout of a message box: title, main and secondary text, button
 * captions, opacity, size, close-button visibility and message type. Each value uses three layers:
 * a backing field with an optional default, a private property that raises notifications for the
 * public and private names, and a public property that checks equality again and raises once more.
 * Defaults are "确定" and "取消" for the buttons, a size of 382 by 137-less 136, and a visible close
 * button.
 */
using Stylet;

namespace CaltaTo.Pages
{
    public class MessageBoxInfo : Screen
    {
        /// <summary>
        /// Backing field for MessageType. Its setter notifies both "MessageType" and
        /// "_MessageType".
        /// </summary>
        private MessageType messageType;
        private MessageType _MessageType
        {
            get { return messageType; }
            set
            {
                if (messageType == value)
                    return;
                messageType = value;
                OnPropertyChanged("MessageType");
                OnPropertyChanged("_MessageType");
            }
        }
        /// <summary>
        /// Equality is checked here and again inside _MessageType, so assigning the current value
        /// raises nothing.
        /// </summary>
        public MessageType MessageType
        {
            get { return _MessageType; }
            set {
                if (this._MessageType == value)
                    return;
                _MessageType = value;
                NotifyOfPropertyChange(()=>this.MessageType);
                this.OnPropertyChanged("MessageType");
            }
        }

        private string showText;
        private string _ShowText
        {
            get { return showText; }
            set
            {
                // Ordinal comparison treats any difference in case or character as a change. Null
                // equals only null, so going from null to "" does raise a notification.
                if (string.Equals(showText, value, System.StringComparison.Ordinal))
                    return;
                showText = value;
                OnPropertyChanged("ShowText");
                OnPropertyChanged("_ShowText");
            }
        }
        public string ShowText
        {
            get { return _ShowText; }
            set
            {
                if (string.Equals(this._ShowText, value, System.StringComparison.Ordinal))
                    return;
                _ShowText = value;
                NotifyOfPropertyChange(() => ShowText);
                OnPropertyChanged("ShowText");
            }
        }

        private string subText;
        private string _SubText
        {
            get { return subText; }
            set
            {
                if (string.Equals(subText, value, System.StringComparison.Ordinal))
                    return;
                subText = value;
                OnPropertyChanged("SubText");
                OnPropertyChanged("_SubText");
            }
        }
        public string SubText
        {
            get { return _SubText; }
            set
            {
                if (string.Equals(this._SubText, value, System.StringComparison.Ordinal))
                    return;
                _SubText = value;
                NotifyOfPropertyChange(() => SubText);
                OnPropertyChanged("SubText");
            }
        }

        /// <summary>
        /// The OK caption defaults to "确定" and keeps it until OkText is assigned.
        /// </summary>
        private string okText = "确定";
        private string _OkText
        {
            get { return okText; }
            set
            {
                if (string.Equals(okText, value, System.StringComparison.Ordinal))
                    return;
                okText = value;
                OnPropertyChanged("OkText");
                OnPropertyChanged("_OkText");
            }
        }
        public string OkText
        {
            get { return _OkText; }
            set
            {
                if (string.Equals(this._OkText, value, System.StringComparison.Ordinal))
                    return;
                _OkText = value;
                NotifyOfPropertyChange(() => OkText);
                OnPropertyChanged("OkText");
            }
        }

        /// <summary>
        /// The cancel caption defaults to "取消" and keeps it until CancelText is assigned.
        /// </summary>
        private string cancelText = "取消";
        private string _CancelText
        {
            get { return cancelText; }
            set
            {
                if (string.Equals(cancelText, value, System.StringComparison.Ordinal))
                    return;
                cancelText = value;
                OnPropertyChanged("CancelText");
                OnPropertyChanged("_CancelText");
            }
        }
        public string CancelText
        {
            get { return _CancelText; }
            set
            {
                if (string.Equals(this._CancelText, value, System.StringComparison.Ordinal))
                    return;
                _CancelText = value;
                NotifyOfPropertyChange(() => CancelText);
                OnPropertyChanged("CancelText");
            }
        }


        /// <summary>
        /// Free-form extra text slot that follows the same notify pattern as ShowText.
        /// </summary>
        private string temp;
        private string _Temp
        {
            get { return temp; }
            set
            {
                if (string.Equals(temp, value, System.StringComparison.Ordinal))
                    return;
                temp = value;
                OnPropertyChanged("Temp");
                OnPropertyChanged("_Temp");
            }
        }
        public string Temp
        {
            get { return _Temp; }
            set
            {
                if (string.Equals(this._Temp, value, System.StringComparison.Ordinal))
                    return;
                _Temp = value;
                NotifyOfPropertyChange(() => Temp);
                OnPropertyChanged("Temp");
            }
        }

        /// <summary>
        /// Starts at 0 because no default is given.
        /// </summary>
        private double opcity;
        private double _Opcity
        {
            get { return opcity; }
            set
            {
                // Doubles are compared with ==, so assigning NaN never counts as equal and always
                // raises notifications.
                if (opcity == value)
                    return;
                opcity = value;
                OnPropertyChanged("Opcity");
                OnPropertyChanged("_Opcity");
            }
        }
        public double Opcity
        {
            get { return _Opcity; }
            set {
                if (this._Opcity == value)
                    return;
                _Opcity = value;
                NotifyOfPropertyChange(() => Opcity); 
                OnPropertyChanged("Opcity");
            }
        }

        /// <summary>
        /// Default dialog width of 382. A change raises "Width" on both layers.
        /// </summary>
        private double width = 382;
        private double _Width
        {
            get { return width; }
            set
            {
                if (width == value)
                    return;
                width = value;
                OnPropertyChanged("Width");
                OnPropertyChanged("_Width");
            }
        }
        public double Width
        {
            get { return _Width; }
            set {
                if (this._Width == value)
                    return;
                _Width = value;
                NotifyOfPropertyChange(() => Width); 
                OnPropertyChanged("Width");
            }
        }

        /// <summary>
        /// Default dialog height of 136.
        /// </summary>
        private double height = 136;
        private double _Height
        {
            get { return height; }
            set
            {
                if (height == value)
                    return;
                height = value;
                OnPropertyChanged("Height");
                OnPropertyChanged("_Height");
            }
        }
        public double Height
        {
            get { return _Height; }
            set {
                if (this._Height == value)
                    return;
                _Height = value;
                NotifyOfPropertyChange(() => Height); 
                OnPropertyChanged("Height"); 
            }
        }

        /// <summary>
        /// The close button is shown by default.
        /// </summary>
        private bool isShowClose = true;
        private bool _IsShowClose
        {
            get { return isShowClose; }
            set
            {
                if (isShowClose == value)
                    return;
                isShowClose = value;
                OnPropertyChanged("IsShowClose");
                OnPropertyChanged("_IsShowClose");
            }
        }
        public bool IsShowClose
        {
            get { return _IsShowClose; }
            set {
                if (this._IsShowClose == value)
                    return;
                _IsShowClose = value;
                NotifyOfPropertyChange(() => IsShowClose);
                OnPropertyChanged("IsShowClose");
            }
        }

        private string title;
        /// <summary>
        /// Backing property for Title under the name _Titlte. Its setter notifies "Title" and
        /// "_Titlte".
        /// </summary>
        private string _Titlte
        {
            get { return title; }
            set
            {
                if (string.Equals(title, value, System.StringComparison.Ordinal))
                    return;
                title = value;
                OnPropertyChanged("Title");
                OnPropertyChanged("_Titlte");
            }
        }
        /// <summary>
        /// Reads and writes go through _Titlte, so Title starts as null until it is set.
        /// </summary>
        public string Title
        {
            get { return _Titlte; }
            set
            {
                if (string.Equals(this._Titlte, value, System.StringComparison.Ordinal))
                    return;
                _Titlte = value;
                NotifyOfPropertyChange(() => Title);
                OnPropertyChanged("Title");
            }
        }
    }
}
