/*
 * Event argument types for a parser's video search. One carries the finished result and an end
 * time, one carries a single added item, and one lets a handler veto an item before it is added,
 * along with the number of items already added.
 */
#region Usings

using System;

#endregion

namespace SolteVan.VideoSites2
{
    public class ParserVideoSearchSuccessfullEndedEventArgs2 : ParserSearchEventArgs2
    {
        public virtual DateTime EndTime { get; set; }
        public virtual VideoSearchResult2 Result { get; protected set; }

        public ParserVideoSearchSuccessfullEndedEventArgs2()
        {
            // EndTime is the moment the args are created; in the parser they are created right
            // when the search ends.
            EndTime = DateTime.Now;
        }

        public ParserVideoSearchSuccessfullEndedEventArgs2(VideoSearchResult2 result)
        {
            EndTime = DateTime.Now;
            Result = result;
        }
    }

    public class ParserVideoSearchItemAddedEventArgs2 : ParserSearchEventArgs2
    {
        public VideoSearchResultItem2 Item { get; protected set; }

        public ParserVideoSearchItemAddedEventArgs2(VideoSearchResultItem2 Item)
        {
            this.Item = Item;
        }

    }

    public class BeforeParserVideoSearchItemAddedEventArgs2 : SearchCancelEventArgs2
    {
        /// <summary>
        /// The number of items in the result list when the event is raised, before the current item
        /// is added.
        /// </summary>
        public int ResultCount { get; protected set; }
        public VideoSearchResultItem2 CurrentItem { get; protected set; }

        public BeforeParserVideoSearchItemAddedEventArgs2(VideoSearchResultItem2 Current, int ResultCount)
        {
            this.CurrentItem = Current;
            this.ResultCount = ResultCount;
            // Cancel starts false, so the item is added unless a handler sets it.
            Cancel = false;
            ParserInformation = new ParserInformation2();
        }
    }
}
