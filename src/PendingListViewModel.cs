/*
 * Keeps a list of pending offline students in step with the server and with the static
 * PendingOfflineStudentList and ProcessedOfflineStudentList stores. WindowLoaded starts
 * GetPendingMsgs and repeats it every 30 seconds. Each result sets RemainProcessCount and is
 * merged into PendingStudentBindingList by UpdateOfflineStudentList. ProcessOfflineStudent,
 * SyncOfflineStudentList and StudentOline each take one student out of the pending set.
 * NotifyCountChange then shows or hides the panel based on the count. The binding list and the
 * pending store are changed together at each step, mostly inside DispatcherManager.BeginInvoke
 * callbacks.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using Stylet;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Threading;

namespace CaltaTo.Pages
{
    public class PendingListViewModel : Screen
    {
        /// <summary>
        /// Shared instance; GetInstance returns it, and each constructor call overwrites it with
        /// the new object.
        /// </summary>
        public static PendingListViewModel instance = null;
        private static readonly object _Lock = new object();

        /// <summary>
        /// Creates an instance under the lock only when none exists yet; otherwise returns the last
        /// one constructed.
        /// </summary>
        public static PendingListViewModel GetInstance()
        {
            if (instance == null)
            {
                lock (_Lock)
                {
                    instance = new PendingListViewModel();
                }
            }

            return instance;
        }

        public PendingListViewModel()
        {
            instance = this;
        }

        private ObservableCollection<OfflineStudentInfo> _pendingStudentBindingList = new ObservableCollection<OfflineStudentInfo>();

        private bool isVisible;

        /// <summary>
        /// Backing wrapper that raises change events for both the public and private names, so
        /// either binding refreshes.
        /// </summary>
        private bool _IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {
                if (this.isVisible == value)
                {
                    return;
                }

                this.isVisible = value;

                this.OnPropertyChanged("IsVisible");
                this.OnPropertyChanged("_IsVisible");
            }
        }

        /// <summary>
        /// Reads false for any role other than "ASSISTANT". The setter compares against this
        /// role-filtered value, so for other roles setting false is a no-op while setting true
        /// still stores true.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (Const.Role != "ASSISTANT")
                {
                    return false;
                }

                return this._IsVisible;
            }
            set
            {
                if (this.IsVisible == value)
                {
                    return;
                }

                this._IsVisible = value;

                this.NotifyOfPropertyChange(() => this.IsVisible);
                this.OnPropertyChanged("IsVisible");
            }
        }

        private bool isMouseDown;

        private bool _IsMouseDown
        {
            get
            {
                return this.isMouseDown;
            }
            set
            {
                if (this.isMouseDown == value)
                {
                    return;
                }

                this.isMouseDown = value;

                this.OnPropertyChanged("IsMouseDown");
                this.OnPropertyChanged("_IsMouseDown");
            }
        }

        public bool IsMouseDown
        {
            get
            {
                return this._IsMouseDown;
            }
            set
            {
                if (this.IsMouseDown == value)
                {
                    return;
                }

                this._IsMouseDown = value;

                this.NotifyOfPropertyChange(() => this.IsMouseDown);
                this.OnPropertyChanged("IsMouseDown");
            }
        }

        public ObservableCollection<OfflineStudentInfo> PendingStudentBindingList
        {
            get
            {
                return this._pendingStudentBindingList;
            }
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check:
                // assigning the same instance raises nothing.
                if (object.Equals(this.PendingStudentBindingList, value))
                {
                    return;
                }
                this._pendingStudentBindingList = value;

                this.OnPropertyChanged("PendingStudentBindingList");
            }
        }

        /// <summary>
        /// Caps the badge text, e.g. 150 gives "99+" and 42 gives "42".
        /// </summary>
        public string RemainProcessCountDisplay
        {
            get
            {
                string displayCount = this.RemainProcessCount.ToString();
                if (this.RemainProcessCount > 99)
                {
                    displayCount = "99+";
                }
                return displayCount;
            }
        }

        private int remainProcessCount;

        private int _RemainProcessCount
        {
            get
            {
                return this.remainProcessCount;
            }
            set
            {
                if (this.remainProcessCount == value)
                {
                    return;
                }

                this.remainProcessCount = value;

                this.OnPropertyChanged("RemainProcessCount");
                this.OnPropertyChanged("RemainProcessCountDisplay");
                this.OnPropertyChanged("_RemainProcessCount");
            }
        }

        public int RemainProcessCount
        {
            get
            {
                return this._RemainProcessCount;
            }
            set
            {
                if (this.RemainProcessCount == value)
                {
                    return;
                }

                this._RemainProcessCount = value;

                this.NotifyOfPropertyChange(() => this.RemainProcessCount);
                this.NotifyOfPropertyChange(() => this.RemainProcessCountDisplay);
                this.OnPropertyChanged("RemainProcessCountDisplay");
                this.OnPropertyChanged("RemainProcessCount");
            }
        }

        /// <summary>
        /// At zero it clears IsVisible and also hides the view's PendingListPanel directly. The
        /// non-zero branch only sets IsVisible and leaves the panel's Visibility as it was.
        /// </summary>
        public void NotifyCountChange()
        {
            if (this.RemainProcessCount == 0)
            {
                this.IsVisible = false;
                (PendingListView.GetInstance().PendingListPanel).Visibility = Visibility.Hidden;
            }
            else
            {
                this.IsVisible = true;
            }
            this.NotifyOfPropertyChange(() => this.RemainProcessCount);
            this.NotifyOfPropertyChange(() => this.RemainProcessCountDisplay);
        }

        /// <summary>
        /// Merges a server snapshot keyed by UserId. Already-pending students only get their
        /// OfflineTime refreshed. Processed ones are skipped, and new ones go into both the store
        /// and the binding list.
        /// </summary>
        public void UpdateOfflineStudentList(ConcurrentDictionary<string, OfflineStudentInfo> offlineStudents)
        {
            foreach (KeyValuePair<string, OfflineStudentInfo> kv in offlineStudents)
            {
                if (PendingOfflineStudentList.Has(kv.Value))
                {
                    PendingOfflineStudentList.Get(kv.Value.UserId).OfflineTime = kv.Value.OfflineTime;
                    continue;
                }
                else if (ProcessedOfflineStudentList.IsProcessed(kv.Value))
                {
                    continue;
                }
                else
                {
                    PendingOfflineStudentList.Add(kv.Value);
                    this.PendingStudentBindingList.Add(kv.Value);
                }
            }

            // Pruning runs only when the snapshot is smaller than the bound list. For example, 2
            // incoming against 3 shown drops the student missing from the keys; equal sizes skip
            // this pass.
            if (offlineStudents.Count < this.PendingStudentBindingList.Count)
            {
                // ToList copies the collection so removing items does not break the enumeration.
                foreach (OfflineStudentInfo student in this.PendingStudentBindingList.ToList())
                {
                    if (!offlineStudents.ContainsKey(student.UserId))
                    {
                        PendingOfflineStudentList.Remove(student);
                        this.PendingStudentBindingList.Remove(student);
                    }
                }
            }

            this.NotifyCountChange();
        }

        /// <summary>
        /// Removes a student by id on the dispatcher and marks it processed; a student not in the
        /// pending store is ignored. RemainProcessCount is left unchanged, but visibility is
        /// re-evaluated.
        /// </summary>
        public void SyncOfflineStudentList(string userId)
        {
            DispatcherManager.BeginInvoke(new Action(() =>
            {
                OfflineStudentInfo student = PendingOfflineStudentList.Get(userId);
                if (student == null)
                {
                    return;
                }

                this.PendingStudentBindingList.Remove(student);
                PendingOfflineStudentList.Remove(student);
                ProcessedOfflineStudentList.Add(student);
            
                this.NotifyCountChange();
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// The success callback moves the student to processed and sends the IM processed command.
        /// It then, on the dispatcher, decrements the count, never below zero, and removes the row.
        /// A failure only shows the error message as an alert.
        /// </summary>
        public void ProcessOfflineStudent(OfflineStudentInfo offlineStudent)
        {
            HttpRequest.handleMsg(offlineStudent.UserId, () =>
            {
                PendingOfflineStudentList.Remove(offlineStudent);
                ProcessedOfflineStudentList.Add(offlineStudent);

                IMManager.SendOfflineMsgProcessedCmd(offlineStudent.UserId);

                DispatcherManager.BeginInvoke(new Action(() =>
                {
                    if (this.RemainProcessCount != 0)
                    {
                        this.RemainProcessCount--;
                        this.NotifyCountChange();
                    }
                    this.PendingStudentBindingList.Remove(offlineStudent);
                }), DispatcherPriority.Normal);
            }, (string errMsg) =>
            {
                MainViewModel.GetInstance(null).ShowAlert(errMsg, null);
                return;
            });
        }

        /// <summary>
        /// Drops the student from both pending collections without recording it as processed, then
        /// lowers the count if it is above zero.
        /// </summary>
        public void StudentOline(string userId)
        {
            OfflineStudentInfo student = PendingOfflineStudentList.Get(userId);
            if (student == null)
            {
                return;
            }

            this.PendingStudentBindingList.Remove(student);
            PendingOfflineStudentList.Remove(student);

            if (this.RemainProcessCount != 0)
            {
                this.RemainProcessCount--;
                this.NotifyCountChange();
            }
        }

        /// <summary>
        /// Polling starts only when RoomInfo.IsContainsTag holds. Elapsed fires every 30000 ms (30
        /// s) on a thread-pool thread, because no SynchronizingObject is set, and one fetch also
        /// runs immediately.
        /// </summary>
        public void WindowLoaded(object sender, EventArgs e)
        {
            if (RoomInfo.IsContainsTag)
            {
                Timer timer = new Timer();
                timer.Interval = 30000;
                timer.Elapsed += (object s, ElapsedEventArgs te) =>
                {
                    GetPendingMsgs();
                };
                timer.Start();
                GetPendingMsgs();
            }
        }

        /// <summary>
        /// The count comes from the server, not from the list size. It is applied and the
        /// visibility re-evaluated before merging the students, and UpdateOfflineStudentList then
        /// calls NotifyCountChange again.
        /// </summary>
        public void GetPendingMsgs()
        {
            HttpRequest.getPendingMsgs((ConcurrentDictionary<string, OfflineStudentInfo> studentList, int count) =>
            {
                DispatcherManager.BeginInvoke(new Action(() =>
                {
                    this.RemainProcessCount = count;

                    this.NotifyCountChange();

                    this.UpdateOfflineStudentList(studentList);
                }), DispatcherPriority.Normal);
            });
        }
    }
}
