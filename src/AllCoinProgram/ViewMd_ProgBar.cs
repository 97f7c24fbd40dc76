/*
 * Holds a progress value and its label text for WPF binding, raising PropertyChanged with the
 * property's name whenever either is set so bound controls update.
 */
#region using

using Newtonsoft.Json.Linq;
using System.ComponentModel;

using System.Runtime.CompilerServices;
using System.Windows;

#endregion

namespace AllCoinProgram
{
    public class ViewMd_ProgBar : INotifyPropertyChanged
    {        
        public ViewMd_ProgBar(double _ProgVal, string _Text)
        {
            this.X_ProgVal = _ProgVal;
            this.X_Text = _Text;
        }



        /// <summary>
        /// Private backing storage; the public setter below raises a change event on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        private double _X_ProgVal { get; set; }
        public double X_ProgVal
        {
            get { return _X_ProgVal; }
            set
            {
                _X_ProgVal = value;
                OnPropertyChanged("X_ProgVal");
            }
        }

        private string _X_Text { get; set; }
        public string X_Text
        {
            get { return _X_Text; }
            set
            {
                _X_Text = value;
                OnPropertyChanged("X_Text");
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            // Nothing is raised when no handler is attached, which holds for the initial sets made
            // inside the constructor.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
