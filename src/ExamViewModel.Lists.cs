/*
 * Loads oral homework packages, exam topics and oral questions through HttpRequest and publishes
 * them to bound view-model collections on the UI dispatcher. GetOralPackageList fetches on the
 * caller's thread, then merges the results into PackageList. The two Refresh methods fetch on a
 * thread-pool task and then replace ExaminationList or OralList wholesale with BeginInvoke.
 * RefreshExamItemList also re-marks topics already recorded in ExamListSelected for that paper.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using CaltaTo.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace CaltaTo.Pages
{
    partial class ExamViewModel
    {
        /// <summary>
        /// 获得作业列表
        /// </summary>
        public void GetOralPackageList()
        {
            // Server errors reach the callback and are shown as an alert.
            dynamic retData = HttpRequest.getOralPackage(errMsg =>
                {
                    MainViewModel.GetInstance().ShowAlert(errMsg);
                    return;
                }
            );

            DispatcherManager.Invoke(() =>
            {
                if (retData != null)
                {
                    foreach (var item in retData)
                    {
                        // Entries without a packageName are skipped, and a packageId already held
                        // as Category 1 is not added again, so repeated calls never duplicate
                        // packages.
                        if (item["packageName"] != null && PackageList.Where(w => w.PaperId == item["packageId"] && w.Category == 1).Count() == 0)
                        {
                            PackageList.Add(new ExamPackage()
                            {
                                PaperId = item["packageId"],
                                PaperName = item["packageName"],
                                PackgeType = 0,
                                Category = 1,
                            });
                        }
                    }
                }
                // Raised even when retData is null, because PackageList is changed in place and
                // OralPackageList listeners must re-read it.
                NotifyOfPropertyChange(() => OralPackageList);
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// 获得指定作业题目的列表
        /// </summary>
        public void RefreshExamItemList(string paperId)
        {
            Task.Run(() =>
            {
                var examinations = GetTopicList(paperId);
                // Only the first 50 topics are kept; for example 73 fetched topics leave indices 0
                // to 49.
                if (examinations.Count > 50)
                {
                    examinations = examinations.GetRange(0, 50);
                }
                // Restores multi-select flags for this paper, so selections made earlier survive a
                // refresh.
                if (ExamListSelected.ContainsKey(paperId))
                {
                    var selectIds = ExamListSelected[paperId];
                    foreach (var item in examinations)
                    {
                        if (selectIds.Contains(item.TopicId))
                        {
                            item.IsMultiSelected = true;
                        }
                    }
                }

                DispatcherManager.BeginInvoke(() =>
                {
                    // A new collection is assigned instead of editing the old one, so the setter
                    // runs on the UI thread.
                    ExaminationList = new ObservableCollection<Examination>(examinations);
                }, System.Windows.Threading.DispatcherPriority.Normal);
            });
        }

        /// <summary>
        /// 获取口语列表
        /// </summary>
        public void RefreshOralItemList(string paperId = "")
        {
            Task.Run(() =>
            {
                var examinations = GetOralTopicList(paperId);
                DispatcherManager.BeginInvoke(() =>
                {
                    OralList = new ObservableCollection<OralQuestion>(examinations);
                }, System.Windows.Threading.DispatcherPriority.Normal);
            });
        }

        /// <summary>
        /// 获得指定作业题目的列表 口语
        /// </summary>
        public List<OralQuestion> GetOralTopicList(string paperId)
        {
            // This may run on the Task.Run thread, so the alert is marshalled to the dispatcher.
            var examinations = HttpRequest.getOralTopicList(paperId, errMsg =>
                {
                    DispatcherManager.BeginInvoke(() =>
                    {
                        MainViewModel.GetInstance().ShowAlert(errMsg);
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                }
            );
            // Returned exactly as the request produced it.
            return examinations;
        }
    }
}
