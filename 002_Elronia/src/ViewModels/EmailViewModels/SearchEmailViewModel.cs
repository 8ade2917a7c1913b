/*
 * Takes search input from the view and publishes it to other code. The search command stores the
 * parameter's text in the static SearchTabMarkVM.SearchText and sends the "UpdateSearchEmail"
 * message; SearchEmailShowViewModel.FilterEmailMessage reads that same static. SearchTabMarkVM
 * keeps the search state in static properties shared by all code.
 */
using System;
using System.Windows.Input;
using Elronia.Managers;
using Xamarin.Forms;

namespace Elronia.ViewModels.EmailViewModels
{
    public class SearchEmailViewModel : BaseViewModel
    {
        string searchResult;
        string searchText;
        string searchPlaceHolder = Resx.AppResources.Search;

        public SearchEmailViewModel()
        {
            // The parameter is converted with ToString, so a null parameter throws; the exception
            // is logged, SearchText keeps its old value and no message is sent.
            SearchCommand = new Command(new Action<object>((obj) =>
            {
                try
                {
                    searchResult = obj.ToString();
                    SearchTabMarkVM.SearchText = searchResult;
                    MessagingCenter.Send<object>(this, "UpdateSearchEmail");
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("SearchEmailViewModel SearchCommand Error:" + ex.ToString());
                }
            }));
        }

        public ICommand SearchCommand { private set; get; }
        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                searchText = value;
                OnPropertyChanged("SearchText");
            }
        }
        public string SearchResult
        {
            get
            {
                return searchResult;
            }
            set
            {
                searchResult = value;
                OnPropertyChanged("SearchResult");
            }
        }
        public string SeachPlaceHolder
        {
            get
            {
                return searchPlaceHolder;
            }
            set
            {
                searchPlaceHolder = value;
                OnPropertyChanged("SeachPlaceHolder");
            }
        }

    }
    /// <summary>
    /// Static search state shared between the two search view models: SearchText feeds
    /// FilterEmailMessage, and SearchTab is the Android category that GetTitle reads. Instances
    /// carry no data.
    /// </summary>
    public class SearchTabMarkVM
    {
        public static bool IsSearch { get; set; }
        public static string SearchTab { get; set; }
        public static string SearchText { get; set; }

        public SearchTabMarkVM()
        {
        }
    }
}
