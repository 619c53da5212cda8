namespace ServiceApp.Core.ViewModel
{
    /// <summary>
    /// Download base.
    /// </summary>
    public class DownloadBase : ViewModelBase
    {
        /// <summary>
        /// Gets or sets the status message.
        /// </summary>
        /// <value>The status message.</value>
        public string StatusMessage
        {
            get { return this.GetValue<string>(); }
            set { this.SetValue(value); }
        }
        /// <summary>
        /// Gets or sets the import status image.
        /// </summary>
        /// <value>The import status image.</value>
        public string ImportStatusImage
        {
            get { return this.GetValue<string>(); }
            set { this.SetValue(value); }
        }
    }
}
