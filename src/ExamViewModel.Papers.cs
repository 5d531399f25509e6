/*
 * Fetches one page of papers over HTTP and merges it into PackageList on the UI dispatcher. Top
 * papers are inserted in order ahead of regular papers, which are appended, and papers whose id
 * already matches a Category 0 entry are skipped. Afterwards the bound list is refreshed and the
 * view height is resized.
 */
using CaltaTo.BLL;
using CaltaTo.Model;
using Stylet;
using System;
using System.Linq;
using System.Windows.Threading;

namespace CaltaTo.Pages
{
    public partial class ExamViewModel: Screen
    {
        public void GetExamList(int page = 1)
        {
           dynamic retData = HttpRequest.GetPapers(10, page, errMsg => {
               
               MainViewModel.GetInstance().ShowAlert(errMsg);
           });
            // A zero totalPages leaves the existing totalpages value unchanged.
            if (retData != null && (int)retData["totalPages"] != 0)
            {
                totalpages =(int)retData["totalPages"];
            }
            if (retData!=null)
            {
                // PackageList is modified on the dispatcher thread.
                DispatcherManager.Invoke(()=> {
                    foreach (var item in retData["topPaperList"])
                    {
                        // Entries with no name, or whose PaperId already matches a Category 0
                        // package, are skipped, so reloading a page adds no duplicates.
                        if (((item["paperName"]) != null) && (Enumerable.Count(PackageList.Where(w => w.PaperId == (item["paperId"]) && w.Category == 0) )== 0))
                        {
                            // Inserting at topPaperListCount and then incrementing it keeps top
                            // papers in arrival order. With two top papers, they land at indices 0
                            // and 1.
                            PackageList.Insert(topPaperListCount, new ExamPackage()
                            {
                                PaperId = item["paperId"],
                                PaperName = item["paperName"],
                                PackgeType = 0
                            });
                            topPaperListCount++;
                        }
                    }

                    foreach (var item in retData["paperList"])
                    {
                        if (((item["paperName"]) != null) && (Enumerable.Count(PackageList.Where(w => w.PaperId == (item["paperId"]) && w.Category == 0))==0))
                        {
                            PackageList.Add(new ExamPackage()
                            {
                                PaperId = item["paperId"],
                                PaperName = item["paperName"],
                                PackgeType = 1
                            });
                        }
                    }

                    NotifyOfPropertyChange(()=>ExamPackageList);
                    // Each item is 92 units tall, so 5 items give a height of 460.
                    ExamView.GetInstance().SetExamListHeight(ExamPackageList.Count*92);
                }, DispatcherPriority.Normal
                );
            }
        }
    }
}
