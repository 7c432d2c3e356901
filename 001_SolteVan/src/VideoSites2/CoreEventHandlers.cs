/*
 * Generic delegates for core-level search events and check-mode switches, each taking a sender and
 * an event argument. Every one except ParserVideoSearchEndedEventHandler bounds its argument to a
 * specific event-args class.
 */
namespace SolteVan.VideoSites2
{
    public delegate void ParserCheckModeSwitchedEventHandler<Args>(object sender, Args e) where Args : ParserCheckModeSwitchedEventArgs2;
    public delegate void ParserVideoSearchEndedEventHandler<E>(object sender, E e);
    public delegate void PlaylistSearchEndedEventHandler2<Arg>(object sender, Arg e) where Arg : PlaylistSearchEndedEventArgs2;
    public delegate void PlaylistSearchStartedEventHandler2<Arg>(object sender, Arg e) where Arg : PlaylistSearchStartedEventArgs2;
    public delegate void VideoSearchByTypeProgressEventHandler2<E>(object sender, E e) where E : VideoSearchByTypeProgressEventArgs2;
    public delegate void VideoSearchEndedEventHandler2<Arg>(object sender, Arg e) where Arg : VideoSearchEndedEventArgs2;
    public delegate void VideoSearchStartedEventHandler2<E>(object sender, E e) where E : VideoSearchStartedEventArgs2;
}
