/*
 * Holds what a two-result popup displays: a title, then an image name, label name and label value
 * for each of two entries, plus an action for its OK button. Every property reads and writes
 * through the base class's GetValue and SetValue, so a bound view sees each change.
 */
using System;
namespace ServiceApp.Core.ViewModel
{
    public class MultipleResultPopupViewModel : ViewModelBase
    {
        public string Title
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string FirstImageName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string SecondImageName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string FirstLabelNameText
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string SecondLabelNameText
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string FirstLabelTextValue
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string SecondLabelTextValue
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

       /// <summary>
       /// Stored like the text values; nothing in this class invokes it.
       /// </summary>
       public Action OkCallBack
        {
            get { return GetValue<Action>(); }
            set { SetValue(value); }
        }

        public MultipleResultPopupViewModel()
        {
        }
    }
}
