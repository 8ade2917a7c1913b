using System;
using System.Threading.Tasks;

namespace Elronia.ViewModels.EmailViewModels
{
    public class QQEmailLoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplied from outside: it takes a script and returns the result string asynchronously.
        /// It stays null until set.
        /// </summary>
        private Func<string, Task<string>> evaluateJavascript;
        public Func<string, Task<string>> EvaluateJavascript 
        {
            set 
            {
                evaluateJavascript = value;
            }
            get 
            {
                return evaluateJavascript;
            }
        }
        public QQEmailLoginViewModel()
        {
        }
    }
}
