/*
 * Tracks the user's CPD years in the content repository. The active year advances when the app
 * runs in a later calendar year and also after each successful submission. Review submission is
 * blocked while the stored CPD year matches the current UTC year. Year strings that fail to parse
 * count as 0.
 */
using BRINOFEN.Base.Services.Interfaces;
using System;
using System.Threading.Tasks;

namespace BRINOFEN.Base.Services.CPD
{
    public class SyICPDManager : ICPDManager
    {
        private readonly Repository _contentRepository;

        public SyICPDManager(Repository contentRepository) 
        {
            _contentRepository = contentRepository;
        }

        public async Task<int> SetCPDYear()
        {
            // An active year that cannot be parsed becomes 0, so it is always behind the clock and
            // gets replaced.
            var active = ParseYearString(_contentRepository.GetCurrentUserActiveCPDYear());

            var current = DateTime.UtcNow.Year;

            /// Need to check if we've loaded the app in a year that has passed.
            if (current > active)
            {
                // The stored active year is only moved forward after January. For example, an
                // active year two behind the clock is left alone in January and replaced by the
                // current year from February on. Either way the current year is returned.
                if(DateTime.UtcNow.Month > 1)
                _contentRepository.SetCurrentUserActiveCPDYear(current);
            }
            return current;
        }

        private int ParseYearString(string year)
        {
            int number = 0;
            if (int.TryParse(year, out number))
            {
                return number;
            }
            else 
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns false only when the stored CPD year equals the current UTC year; an unparsable
        /// year (0) allows submission.
        /// </summary>
        public bool CanSubmitCPDForReview()
        {
            var cpdYear = ParseYearString(_contentRepository.GetCurrentUserCPDYear());
            var currentYear = DateTime.UtcNow.Year;
            if (cpdYear == currentYear)
            {
                return false;
            }
            return true;
        }

        public void SubmittedCPDSuccess()
        {
            var activeCPD = ParseYearString(_contentRepository.GetCurrentUserActiveCPDYear());
            var cpdyear = ParseYearString(_contentRepository.GetCurrentUserCPDYear());

            /// Mark last CPD
            _contentRepository.SetLastSubmittedCPDYear(activeCPD);
            ///Push the active year up 1
            _contentRepository.SetCurrentUserActiveCPDYear(activeCPD + 1);
        }

        public bool SupportCPD()
        {
            return true;
        }
    }
}
