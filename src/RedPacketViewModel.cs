/*
 * Runs a dialog that sends a red packet either to a whole class or to chosen small classes, and
 * hands out a shared instance through GetInstance. A send starts in PublishRedPacket, which needs
 * a target and picks the message text. CheckForbbidenWord then runs a server word check, and on a
 * pass it calls HttpRequest.SendRedPacket. On a success code it stores the returned counts in
 * RoomInfo.CydeZo, rebuilds the count labels and info texts, announces the send through IMManager
 * and the chat view, records statistics and closes the dialog. The other known outcomes show a
 * closeable toast keyed by its title, which a timer later closes by the same title.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils.Logger;
using Stylet;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

namespace CaltaTo.Pages
{
    /// <summary>
    /// Stylet Screen whose properties the red packet view binds to. The static _instance lets the
    /// view and other view models reach the live object.
    /// </summary>
    class RedPacketViewModel : Screen
    {
        /// <summary>
        /// Holds the object that GetInstance returns. Both GetInstance and the constructor write
        /// it, so the most recently constructed object is the one returned.
        /// </summary>
        private static RedPacketViewModel _instance = null;
        private static readonly object _Lock = new object();

        /// <summary>
        /// 获取红包界面的ViewModel对象
        /// </summary>
        /// <returns></returns>
        public static RedPacketViewModel GetInstance()
        {
            // Creates an instance on first use and returns the stored one after that. The
            // constructor also assigns _instance, so any later construction replaces what this
            // returns.
            if (_instance == null)
            {
                lock (_Lock)
                {
                    _instance = new RedPacketViewModel();
                }
            }
            return _instance;
        }

        /// <summary>
        /// Registers the new object as the shared instance. Every construction replaces the
        /// previous value of _instance.
        /// </summary>
        public RedPacketViewModel()
        {
            _instance = this;
        }

        /// <summary>
        /// 用户选中的小班集合（小班编码，小班名称）
        /// </summary>
        public ConcurrentDictionary<string, string> SmallClassSelected = new ConcurrentDictionary<string, string>();

        private bool _LoadSmallClassList;
        /// <summary>
        /// The field initializers read RoomInfo.CydeZo once, when the object is built. The labels
        /// keep those values until a successful send rewrites them. The format is remaining/limit:
        /// LastFullClassCount "3" and FullClassCountLimit "5" give "3/5".
        /// </summary>
        private string _RemainFullClassRedPacketNumber = $"{RoomInfo.CydeZo.LastFullClassCount}/{RoomInfo.CydeZo.FullClassCountLimit}";
        private string _RemainSmallClassRedPacketNumber = $"{RoomInfo.CydeZo.LastSmallClassCount}/{RoomInfo.CydeZo.SmallClassCountLimit}";
        private string _LeaveMessageNumber = "8/15";
        private bool _IsCheckedSmallClass;
        /// <summary>
        /// Passed unchanged to HttpRequest.SendRedPacket with every send, and starts at 2 until the
        /// bound property changes it.
        /// </summary>
        private int _CydeZoNumber = 2;
        private ObservableCollection<RedPacketSmallClass> _RedPacketClassList = new ObservableCollection<RedPacketSmallClass>();
        private bool _IsCheckedAllClass;
        private bool _IsShowFirstSmallClassName;
        private string _FirstSmallClassName = "";
        private bool _IsShowSelectedSmallClassNumber;
        private string _SelectedSmallClassNumber = "";
        /// <summary>
        /// Built from the two limits when the object is constructed. A successful send rebuilds the
        /// same text from the limits current at that time.
        /// </summary>
        private string _RedPacketInfoArticle3 = "3、红包根据发送对象，分为全班红包和小班红包。全班红包每节课可以发" + RoomInfo.CydeZo.FullClassCountLimit + "次；小班红包根据小班数量，小班越多可发次数越多，本节课可发" + RoomInfo.CydeZo.SmallClassCountLimit + "次。";
        /// <summary>
        /// The sent count is derived as limit minus remaining, after Convert.ToInt32 on the string
        /// values. Limit "5" and remaining "3" give "2次". A null string converts to 0, and a
        /// non-numeric one throws FormatException while the object is being built.
        /// </summary>
        private string _RedPacketInfoArticle5 = $"5、本节课已发送全班红包：" +
            $"{Convert.ToString(Convert.ToInt32(RoomInfo.CydeZo.FullClassCountLimit) - Convert.ToInt32(RoomInfo.CydeZo.LastFullClassCount))}次" +
            $"；小班红包：" +
            $"{Convert.ToString(Convert.ToInt32(RoomInfo.CydeZo.SmallClassCountLimit) - Convert.ToInt32(RoomInfo.CydeZo.LastSmallClassCount))}次。";
        private bool _ConfirmRedPacketStatus;   //红包的确认状态

        /// <summary>
        /// 初始化小班列表
        /// </summary>
        public void InitSmallClassList()
        {
            // Items are appended, not replaced, so each call adds the whole list again. Every item
            // starts unselected and enabled.
            // The answer comes off the UI thread: the bound list is filled on the dispatcher.
            HttpRequest.getSmallClassList(smallClassList => DispatcherManager.BeginInvoke(() =>
            {
                foreach (var keyValue in smallClassList)
                {
                    RedPacketSmallClass item = new RedPacketSmallClass()
                    {
                        IsClassSelected = false,
                        EnableSelect = true,
                        SmallClassCode = keyValue.Key,
                        SmallClassName = keyValue.Value
                    };
                    // The key becomes the code that is later comma-joined into the send request
                    // and the statistics, and the value is the display name. Items are added to
                    // the existing collection instance, so the private RedPacketClassList setter
                    // never fires.
                    RedPacketClassList.Add(item);
                }
            }));
        }


        /// <summary>
        /// 是否可用小班列表
        /// </summary>
        /// <param name="isEnable"></param>
        public void EnableSmallClassList(bool isEnable)
        {
            // Sets EnableSelect on every item in the list to isEnable. Each item's IsClassSelected
            // and the SmallClassSelected dictionary are left untouched.
            if (isEnable)
            {
                foreach(var smallClass in RedPacketClassList)
                {
                    smallClass.EnableSelect = true;
                }
            }
            else
            {
                foreach (var smallClass in RedPacketClassList)
                {
                    smallClass.EnableSelect = false;
                }
            }
        }

        public bool LoadSmallClassList
        {
            get
            {
                return _LoadSmallClassList;
            }
            set
            {
                // Returning early on an equal value means bindings get no notification when the
                // same value is assigned again. Every property setter below follows this shape.
                if (_LoadSmallClassList == value)
                    return;
                _LoadSmallClassList = value;
                this.OnPropertyChanged("LoadSmallClassList");
                this.NotifyOfPropertyChange(() => this.LoadSmallClassList);
            }
        }

        /// <summary>
        /// Rewritten after a successful send as the server's fullClassCnt plus "/" plus the
        /// full-class limit, for example "2/5".
        /// </summary>
        public string RemainFullClassRedPacketNumber
        {
            get
            {
                return this._RemainFullClassRedPacketNumber;
            }
            set
            {
                if (string.Equals(this._RemainFullClassRedPacketNumber, value, StringComparison.Ordinal))
                    return;
                this._RemainFullClassRedPacketNumber = value;
                this.OnPropertyChanged("RemainFullClassRedPacketNumber");
                this.NotifyOfPropertyChange(() => this.RemainFullClassRedPacketNumber);
            }
        }

        /// <summary>
        /// Rewritten after a successful send as the server's smallClassCnt plus "/" plus the
        /// small-class limit.
        /// </summary>
        public string RemainSmallClassRedPacketNumber
        {
            get
            {
                return this._RemainSmallClassRedPacketNumber;
            }
            set
            {
                if (string.Equals(this._RemainSmallClassRedPacketNumber, value, StringComparison.Ordinal))
                    return;
                this._RemainSmallClassRedPacketNumber = value;
                this.OnPropertyChanged("RemainSmallClassRedPacketNumber");
                this.NotifyOfPropertyChange(() => this.RemainSmallClassRedPacketNumber);
            }
        }


        public string LeaveMessageNumber
        {
            get
            {
                return this._LeaveMessageNumber;
            }
            set
            {
                if (string.Equals(this._LeaveMessageNumber, value, StringComparison.Ordinal))
                    return;
                this._LeaveMessageNumber = value;
                this.OnPropertyChanged("LeaveMessageNumber");
                this.NotifyOfPropertyChange(() => this.LeaveMessageNumber);
            }
        }



        public bool IsCheckedSmallClass
        {
            get
            {
                return this._IsCheckedSmallClass;
            }
            set
            {
                if (this._IsCheckedSmallClass == value)
                    return;
                this._IsCheckedSmallClass = value;
                this.OnPropertyChanged("IsCheckedSmallClass");
                this.NotifyOfPropertyChange(() => this.IsCheckedSmallClass);
            }
        }
        public int CydeZoNumber
        {
            get
            {
                return this._CydeZoNumber;
            }
            set
            {
                if (this._CydeZoNumber == value)
                    return;
                this._CydeZoNumber = value;
                this.OnPropertyChanged("CydeZoNumber");
                this.NotifyOfPropertyChange(() => this.CydeZoNumber);
            }
        }

        public ObservableCollection<RedPacketSmallClass> RedPacketClassList
        {
            get
            {
                return this._RedPacketClassList;
            }
            private set
            {
                // ObservableCollection does not override Equals, so this is reference equality.
                // Only assigning a different collection instance raises notifications.
                if (object.Equals((object)this.RedPacketClassList, (object)value))
                    return;
                this._RedPacketClassList = value;
                this.NotifyOfPropertyChange(() => this.RedPacketClassList);
                this.OnPropertyChanged("RedPacketClassList");
            }
        }

        /// <summary>
        /// Chooses the target. When true, the selected small classes are ignored, the request
        /// carries an empty code string, and the statistics list every code in RedPacketClassList.
        /// </summary>
        public bool IsCheckedAllClass
        {
            get
            {
                return this._IsCheckedAllClass;
            }
            set
            {
                if (this._IsCheckedAllClass == value)
                    return;
                this._IsCheckedAllClass = value;
                this.OnPropertyChanged("IsCheckedAllClass");
                this.NotifyOfPropertyChange(() => this.IsCheckedAllClass);
            }
        }

        public bool IsShowFirstSmallClassName
        {
            get
            {
                return this._IsShowFirstSmallClassName;
            }
            set
            {
                if (this._IsShowFirstSmallClassName == value)
                    return;
                this._IsShowFirstSmallClassName = value;
                this.OnPropertyChanged("IsShowFirstSmallClassName");
                this.NotifyOfPropertyChange(() => this.IsShowFirstSmallClassName);
            }
        }

        public string FirstSmallClassName
        {
            get
            {
                return this._FirstSmallClassName;
            }
            set
            {
                if (string.Equals(this._FirstSmallClassName, value, StringComparison.Ordinal))
                    return;
                this._FirstSmallClassName = value;
                this.OnPropertyChanged("FirstSmallClassName");
                this.NotifyOfPropertyChange(() => this.FirstSmallClassName);
            }
        }

        public bool IsShowSelectedSmallClassNumber
        {
            get
            {
                return this._IsShowSelectedSmallClassNumber;
            }
            set
            {
                if (this._IsShowSelectedSmallClassNumber == value)
                    return;
                this._IsShowSelectedSmallClassNumber = value;
                this.OnPropertyChanged("IsShowSelectedSmallClassNumber");
                this.NotifyOfPropertyChange(() => this.IsShowSelectedSmallClassNumber);
            }
        }

        public string SelectedSmallClassNumber
        {
            get
            {
                return this._SelectedSmallClassNumber;
            }
            set
            {
                if (string.Equals(this._SelectedSmallClassNumber, value, StringComparison.Ordinal))
                    return;
                this._SelectedSmallClassNumber = value;
                this.OnPropertyChanged("SelectedSmallClassNumber");
                this.NotifyOfPropertyChange(() => this.SelectedSmallClassNumber);
            }
        }

        /// <summary>
        /// Holds the third info line. It is reassigned after each successful send.
        /// </summary>
        public string RedPacketInfoArticle3
        {
            get
            {
                return this._RedPacketInfoArticle3;
            }
            set
            {
                if (string.Equals(this._RedPacketInfoArticle3, value, StringComparison.Ordinal))
                    return;
                this._RedPacketInfoArticle3 = value;
                this.OnPropertyChanged("RedPacketInfoArticle3");
                this.NotifyOfPropertyChange(() => this.RedPacketInfoArticle3);
            }
        }

        /// <summary>
        /// Holds the fifth info line, with sent counts derived as limit minus remaining. It is
        /// reassigned after each successful send.
        /// </summary>
        public string RedPacketInfoArticle5
        {
            get
            {
                return this._RedPacketInfoArticle5;
            }
            set
            {
                if (string.Equals(this._RedPacketInfoArticle5, value, StringComparison.Ordinal))
                    return;
                this._RedPacketInfoArticle5 = value;
                this.OnPropertyChanged("RedPacketInfoArticle5");
                this.NotifyOfPropertyChange(() => this.RedPacketInfoArticle5);
            }
        }

        /// <summary>
        /// 关闭红包界面
        /// </summary>
        public void CloseWindow()
        {
            // Resets IsOpenRedPacketView on the interaction view model, then closes the view
            // window. Both the cancel action and a successful send end here.
            InteractionViewModel.GetInstance().IsOpenRedPacketView = false;
            RedPacketView.GetInstance().CloseWindow();
        }

        /// <summary>
        /// 检查发送的文本是否含有违禁字符
        /// </summary>
        /// <param name="SendingMsg"></param>
        public void CheckForbbidenWord(String SendingMsg)
        {
            // The check is asynchronous, so this method returns at once. The callback is queued on
            // the dispatcher, so all the handling below, including the send request, starts on the
            // UI thread.
            HttpRequest.CheckRedPacketSendWords(SendingMsg, delegate (bool checkresult, object checkInfo)
            {
                DispatcherManager.BeginInvoke(new Action(() =>
                {
                    // A false checkresult means the check request itself failed, and the code
                    // shows a detection error. A true value means checkInfo carries a verdict
                    // under result.suggest.
                    if (checkresult)
                    {
                        // Only the exact value "pass" continues to the send. Any other suggest
                        // value goes to the blocked-words branch.
                        if ((string)Convert.ToString(((dynamic)checkInfo)["result"]["suggest"]) == "pass")
                        {
                            String smallClassCodes = string.Empty;    //小班的类型编码
                            // For a whole-class send the code string stays empty. Otherwise the
                            // selected keys are joined with commas, so two keys give "k1,k2".
                            // ConcurrentDictionary does not guarantee enumeration order, so the
                            // order can differ from the order of selection.
                            if (!IsCheckedAllClass)
                            {
                                foreach (var kp in SmallClassSelected)
                                {
                                    if (String.IsNullOrEmpty(smallClassCodes))
                                        smallClassCodes = kp.Key;
                                    else
                                        smallClassCodes = smallClassCodes + "," + kp.Key;
                                }
                            }

                            // The result flag tells whether the request succeeded. This callback
                            // body is not queued on the dispatcher itself; only the scroll and the
                            // window close below are.
                            HttpRequest.SendRedPacket(smallClassCodes, SendingMsg,
                                IsCheckedAllClass, CydeZoNumber, delegate (bool result, object info)
                                {
                                    if (result)
                                    {
                                        // result.code picks the outcome. Any code other than "1"
                                        // to "5" falls to default and shows nothing to the user.
                                        switch ((string)Convert.ToString(((dynamic)info)["result"]["code"]))
                                        {
                                            case "1"://成功
                                                // The server counts overwrite the stored remaining
                                                // counts first, because RedPacketInfoArticle5 below
                                                // recomputes the sent counts from them. Limit "5"
                                                // and a new fullClassCnt "2" give 3 sent.
                                                RoomInfo.CydeZo.LastSmallClassCount =
                                                    Convert.ToString(((dynamic)info)["result"]["smallClassCnt"]);
                                                RoomInfo.CydeZo.LastFullClassCount =
                                                    Convert.ToString(((dynamic)info)["result"]["fullClassCnt"]);
                                                RemainSmallClassRedPacketNumber = Convert.ToString(((dynamic)info)["result"]["smallClassCnt"]) + "/" + RoomInfo.CydeZo.SmallClassCountLimit;
                                                RemainFullClassRedPacketNumber = Convert.ToString(((dynamic)info)["result"]["fullClassCnt"]) + "/" + RoomInfo.CydeZo.FullClassCountLimit;
                                                string flowId = Convert.ToString(((dynamic)info)["result"]["flowId"]);
                                                RedPacketInfoArticle3 = "3、红包根据发送对象，分为全班红包和小班红包。全班红包每节课可以发" + RoomInfo.CydeZo.FullClassCountLimit + "次；小班红包根据小班数量，小班越多可发次数越多，本节课可发" + RoomInfo.CydeZo.SmallClassCountLimit + "次。";
                                                RedPacketInfoArticle5 = $"5、本节课已发送全班红包：" +
                                            $"{Convert.ToString(Convert.ToInt32(RoomInfo.CydeZo.FullClassCountLimit) - Convert.ToInt32(RoomInfo.CydeZo.LastFullClassCount))}次" +
                                            $"；小班红包：" +
                                            $"{Convert.ToString(Convert.ToInt32(RoomInfo.CydeZo.SmallClassCountLimit) - Convert.ToInt32(RoomInfo.CydeZo.LastSmallClassCount))}次。";

                                                MainViewModel.GetInstance().ShowToast("红包发送成功");

                                                //将红包赠送信息，有新消息提示
                                                string awardTips = string.Empty;
                                                // sendType is 1 for a whole-class send and 0 for
                                                // small classes. It goes to IMManager together with
                                                // the flow id from the response and the comma-joined
                                                // codes, which are empty for a whole class.
                                                int sendType = 0;
                                                if (IsCheckedAllClass)
                                                {
                                                    sendType = 1;
                                                    awardTips = RoomInfo.NickName + "老师壕气冲天，给全班同学一人一个大红包！";
                                                }
                                                else
                                                {
                                                    // The tip lists each selected class name in brackets
                                                    // in dictionary order, so two names give "【X】【Y】"
                                                    // between the fixed phrases.
                                                    awardTips = RoomInfo.NickName + "老师壕气冲天，给";
                                                    foreach (var kp in SmallClassSelected)
                                                    {
                                                        awardTips = awardTips + "【" + kp.Value + "】";
                                                    }
                                                    awardTips = awardTips + "的同学一人一个大红包！";
                                                }
                                                LogHelper.Info("awardTips:" + awardTips);

                                                // Read from the response. It is passed as an int to
                                                // the IM message and as a string to the statistics
                                                // call.
                                                int teacherSendCnt = Convert.ToInt32(((dynamic)info)["result"]["teacherSendCnt"]);

                                                IMManager.SendRedPacketMsg(flowId, sendType, smallClassCodes, SendingMsg, awardTips, teacherSendCnt);

                                                // Adds the same tip text to the local chat as a
                                                // tutor message, then tells the chat view its source
                                                // changed.
                                                Model.Message message = new Model.Message
                                                {
                                                    MsgType = MsgType.TUTORMSG,
                                                    UserId = RoomInfo.UserId,
                                                    SubText = awardTips,

                                                };
                                                CommunicateViewModel.GetInstance().AddMessage(message);
                                                CommunicateViewModel.GetInstance().MessegeSourceUpdated(true);
                                                // The scroll is queued so it runs after the chat
                                                // update has been processed. It does nothing while
                                                // the chat view has no scrollViewer.
                                                DispatcherManager.BeginInvoke(new Action(() =>
                                                {
                                                    if ((object)CommunicateView.GetInstance().scrollViewer != null)
                                                    {
                                                        CommunicateView.GetInstance().scrollViewer.ScrollToEnd();
                                                    }
                                                }), DispatcherPriority.Normal);

                                                //数据落库
                                                if (IsCheckedAllClass)
                                                {
                                                    // A whole-class send records every code in
                                                    // RedPacketClassList, so three loaded classes give
                                                    // "c1,c2,c3". If the list has not been loaded, the
                                                    // string is empty.
                                                    string SmallClassCodes = string.Empty;
                                                    foreach (var smallClass in RedPacketClassList)
                                                    {
                                                        if (String.IsNullOrEmpty(SmallClassCodes))
                                                            SmallClassCodes = smallClass.SmallClassCode;
                                                        else
                                                            SmallClassCodes = SmallClassCodes + "," + smallClass.SmallClassCode;
                                                    }
                                                    UserActionManager.SendRedPacketStatistics("1001", SmallClassCodes, Convert.ToString(teacherSendCnt));
                                                }
                                                else
                                                {
                                                    // A small-class send records the same comma-joined
                                                    // selected codes that went into the send request.
                                                    UserActionManager.SendRedPacketStatistics("1002", smallClassCodes, Convert.ToString(teacherSendCnt));
                                                }

                                                // Closing is queued last, after the announcement,
                                                // the chat update and the statistics call.
                                                DispatcherManager.BeginInvoke(new Action(() =>
                                                {
                                                    CloseWindow();
                                                }), DispatcherPriority.Normal);

                                                break;
                                            case "2"://到达次数上限
                                                // The toast title is the key that the later close
                                                // uses, so the two strings must match exactly.
                                                // TimerHelper.SetTimeOut runs the close after 3, and
                                                // the close itself is queued on the dispatcher.
                                                MainViewModel.GetInstance().ShowCloseableToast("发送红包次数已达上限", "发红包到达上限提醒");
                                                TimerHelper.SetTimeOut(3, () =>
                                                {
                                                    DispatcherManager.BeginInvoke(new Action(() =>
                                                    {
                                                        MainViewModel.GetInstance().CloseCloseableToast("发红包到达上限提醒");
                                                    }), DispatcherPriority.Normal);
                                                });
                                                break;
                                            case "3"://小班红包次数不足
                                                // Same show-then-timed-close pattern, keyed by the
                                                // small-class shortage title. The selection and the
                                                // dialog stay as they are.
                                                MainViewModel.GetInstance().ShowCloseableToast("剩余发送次数不足，请减少小班数量", "小班红包数量不足");
                                                TimerHelper.SetTimeOut(3, () =>
                                                {
                                                    DispatcherManager.BeginInvoke(new Action(() =>
                                                    {
                                                        MainViewModel.GetInstance().CloseCloseableToast("小班红包数量不足");
                                                    }), DispatcherPriority.Normal);
                                                });
                                                break;
                                            case "4"://未知错误
                                                // Same pattern, keyed by the retry title. The stored
                                                // counts and labels are left unchanged.
                                                MainViewModel.GetInstance().ShowCloseableToast("赠送失败，请稍后重试", "赠送失败重试提醒");
                                                TimerHelper.SetTimeOut(3, () =>
                                                {
                                                    DispatcherManager.BeginInvoke(new Action(() =>
                                                    {
                                                        MainViewModel.GetInstance().CloseCloseableToast("赠送失败重试提醒");
                                                    }), DispatcherPriority.Normal);
                                                });
                                                break;
                                            case "5"://课程结束
                                                // Same pattern, keyed by the course-ended title.
                                                MainViewModel.GetInstance().ShowCloseableToast("课程已结束，不可发送红包", "课程结束不可发红包提醒");
                                                TimerHelper.SetTimeOut(3, () =>
                                                {
                                                    DispatcherManager.BeginInvoke(new Action(() =>
                                                    {
                                                        MainViewModel.GetInstance().CloseCloseableToast("课程结束不可发红包提醒");
                                                    }), DispatcherPriority.Normal);
                                                });
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // The request failed. The info object, converted to text,
                                        // is shown as the toast message.
                                        MainViewModel.GetInstance().ShowCloseableToast(Convert.ToString(info), "发红包失败提醒");
                                        TimerHelper.SetTimeOut(3, () =>
                                        {
                                            DispatcherManager.BeginInvoke(new Action(() =>
                                            {
                                                MainViewModel.GetInstance().CloseCloseableToast("发红包失败提醒");
                                            }), DispatcherPriority.Normal);
                                        });
                                    }
                                });
                        }
                        else
                        {
                            // result.keywords is a comma-separated list. Duplicates are dropped in
                            // first-seen order and the rest are rejoined: "a,b,a" gives lstDis
                            // [a,b], then strwad ",a,b", then Substring(1) gives "a,b". Split
                            // always yields at least one element, so strwad starts with a comma
                            // and the Substring stays in range.
                            List<string> lstForbbidenWord = ((string)Convert.ToString(((dynamic)checkInfo)["result"]["keywords"])).Split(',').ToList();
                            List<string> lstDis = new List<string>();
                            foreach (string item in lstForbbidenWord)
                            {
                                if (!lstDis.Contains(item))
                                {
                                    lstDis.Add(item);
                                }
                            }
                            string strwad = string.Empty;
                            foreach (string item in lstDis)
                            {
                                strwad = strwad + "," + item;
                            }
                            strwad = strwad.Substring(1, strwad.Length - 1);
                            // The deduplicated words are quoted inside the toast, and nothing is
                            // sent. The user must edit the text and publish again.
                            string strShow = $"您输入的文字中“{strwad}”为屏蔽字符，请修改后发送";
                            MainViewModel.GetInstance().ShowCloseableToast(strShow, "红包敏感词提醒");
                            TimerHelper.SetTimeOut(3, () =>
                            {
                                DispatcherManager.BeginInvoke(new Action(() =>
                                {
                                    MainViewModel.GetInstance().CloseCloseableToast("红包敏感词提醒");
                                }), DispatcherPriority.Normal);
                            });
                        }
                    }
                    else
                    {
                        // The check request itself failed. A detection-error toast is shown, and
                        // the send is never attempted.
                        MainViewModel.GetInstance().ShowCloseableToast("红包敏感词检测出现异常，请稍后再试", "红包敏感词检测异常");
                        TimerHelper.SetTimeOut(3, () =>
                        {
                            DispatcherManager.BeginInvoke(new Action(() =>
                            {
                                MainViewModel.GetInstance().CloseCloseableToast("红包敏感词检测异常");
                            }), DispatcherPriority.Normal);
                        });
                    }
                }), DispatcherPriority.Normal);
            });
        }

        /// <summary>
        /// 赠送红包
        /// </summary>
        public void PublishRedPacket()
        {
            //未选中任何小班且未选中全班时，提示未选中红包赠送对象
            if (SmallClassSelected.Count == 0 && IsCheckedAllClass == false)
            {
                // Neither a small class is selected nor the whole class is checked. The toast is
                // shown, an error is logged, and the method returns before any request is made.
                MainViewModel.GetInstance().ShowCloseableToast("未选中红包赠送对象", "未选择红包对象失败提醒");
                TimerHelper.SetTimeOut(3, () =>
                {
                    DispatcherManager.BeginInvoke(new Action(() =>
                    {
                        MainViewModel.GetInstance().CloseCloseableToast("未选择红包对象失败提醒");
                    }), DispatcherPriority.Normal);
                });
                LogHelper.Error("赠送红包失败，未选中红包赠送对象");
                return;
            }

            //当留言不为空时，检查发送的留言内容是否含有违禁字符
            string SendingMessage = RedPacketView.GetInstance().LeaveMessageTextBox.Text;
            // Text that is null, empty or only whitespace counts as empty. Non-empty text is
            // passed on untrimmed, as read from the text box.
            if (SendingMessage != null && SendingMessage.Trim() != string.Empty)
            {
                CheckForbbidenWord(RedPacketView.GetInstance().LeaveMessageTextBox.Text);
            }
            else
            {
                //若留言为空，则使用默认留言：“好好学习，天天向上”
                String defaultMessage = "好好学习，天天向上";
                // The default message still goes through the word check and then becomes the
                // message that is sent.
                CheckForbbidenWord(defaultMessage);
            }
        }

        /// <summary>
        /// 取消红包
        /// </summary>
        public void UnpublishRedPacket()
        {
            // Cancelling only closes the window. SmallClassSelected, the checkboxes and the text
            // box content are not reset here.
            CloseWindow();
        }

        /// <summary>
        /// 红包的确认状态
        /// </summary>
        public bool ConfirmRedPacketStatus
        {
            // Not read or written anywhere else in this class. Changes reach the view only through
            // the notifications in the setter.
            get
            {
                return this._ConfirmRedPacketStatus;
            }
            set
            {
                if (this._ConfirmRedPacketStatus == value)
                    return;
                this._ConfirmRedPacketStatus = value;
                this.OnPropertyChanged("ConfirmRedPacketStatus");
                this.NotifyOfPropertyChange(() => this.ConfirmRedPacketStatus);
            }
        }
    }
}
