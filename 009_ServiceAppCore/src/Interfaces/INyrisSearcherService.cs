/*
 * Image search state and operations: result offers, categories and their scores, a filtered flag
 * and image path. It also has a start method taking a cropping flag, and score and category
 * filters taking a float percent.
 */
using System.Collections.Generic;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface INyrisSearcherService
    {
        IList<string> Offers { get; set; }
        IList<string> Categories { get; set; }
        IList<OffersScore> OffersScores { get; set; }
        IList<CategoryScore> CategoryScores { get; set; }

        bool IsFiltered { get; set; }

        string ImagePath { get; set; }

        void StartNyris(bool cropping);

        void ScoreFilter(float percent);

        void ScoreCategory(float percent);
    }
}
