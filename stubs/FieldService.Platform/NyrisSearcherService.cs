// Stand-in for the image search of the field-service app's platform projects (the Nyris searcher, an
// outside image-search service): there is no camera here, so the picture is a text of what it shows,
// typed into a prompt on the console (for a crop, the last one is offered again to narrow), and the
// search is the backend stand-in's image search (ApiBaseUrl + "imagesearch"), which scores the
// articles it knows against it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServiceApp.Core.Infrastructure.Messages;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Resources;
using Xamarin.Forms;

namespace ServiceApp.Platform
{
    /// <summary>
    /// A search asks for the picture, then keeps the offers and categories found with their scores
    /// and reports the scan finished (there is no photo: ImagePath stays empty); a cancelled prompt
    /// ends the search without a result. The score
    /// filters keep the offers and categories that scored at least the given share.
    /// </summary>
    public class NyrisSearcherService : INyrisSearcherService
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly IMvxMessenger messenger;
        private readonly IAppEnvironment appEnvironment;
        private readonly ILogger<NyrisSearcherService> logger;
        private string picture;

        public NyrisSearcherService(IMvxMessenger messenger, IAppEnvironment appEnvironment, ILogger<NyrisSearcherService> logger)
        {
            this.messenger = messenger;
            this.appEnvironment = appEnvironment;
            this.logger = logger;
        }

        public IList<string> Offers { get; set; } = new List<string>();
        public IList<string> Categories { get; set; } = new List<string>();
        public IList<OffersScore> OffersScores { get; set; } = new List<OffersScore>();
        public IList<CategoryScore> CategoryScores { get; set; } = new List<CategoryScore>();
        public bool IsFiltered { get; set; }
        public string ImagePath { get; set; }

        public void StartNyris(bool cropping) => Device.BeginInvokeOnMainThread(async () =>
        {
            var text = await Application.Current.MainPage.DisplayPromptAsync("Image search", "What does the picture show?",
                AppResources.alert_option_ok, AppResources.alert_option_cancel, initialValue: cropping ? picture : null);
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            picture = text;
            try
            {
                using var response = await Client.PostAsync(new Uri(new Uri(appEnvironment.ApiBaseUrl), "imagesearch"), new StringContent(text));
                var result = JObject.Parse(await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync());
                OffersScores = result["offers"].Select(o => new OffersScore { MatNo = (string)o["matNo"], Score = (float)o["score"] }).ToList();
                CategoryScores = result["categories"].Select(c => new CategoryScore { Category = (string)c["name"], Score = (float)c["score"] }).ToList();
            }
            catch (Exception e) when (e is HttpRequestException || e is JsonException)
            {
                logger.LogWarning(e, "The image search failed");
                OffersScores = new List<OffersScore>();
                CategoryScores = new List<CategoryScore>();
            }
            Offers = OffersScores.Select(o => o.MatNo).ToList();
            Categories = CategoryScores.Select(c => c.Category).ToList();
            messenger.Publish(new ScanFinishedMessage(this));
        });

        public void ScoreFilter(float percent)
        {
            Offers = OffersScores.Where(o => o.Score >= percent).Select(o => o.MatNo).ToList();
            IsFiltered = true;
        }

        public void ScoreCategory(float percent)
        {
            Categories = CategoryScores.Where(c => c.Score >= percent).Select(c => c.Category).ToList();
            IsFiltered = true;
        }
    }
}
