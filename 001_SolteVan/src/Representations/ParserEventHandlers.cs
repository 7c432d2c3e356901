/*
 * Declares generic delegates for a parser's video and playlist search events. Each takes a sender
 * and an argument whose type is bounded by a constraint, and the parser and core interfaces close
 * them over concrete event-argument classes. Each bound is either a specific argument class or one
 * of the shared bases ParserSearchEventArgs2 and SearchCancelEventArgs2.
 */
using SolteVan.VideoSites2;

namespace SolteVan.Representations
{
    public delegate void BeforeParserPlaylistSearchItemAddedEventHandler<Arg>(object sender, Arg e) where Arg : BeforeParserPlaylistSearchItemAddedEventArgs2;
    /// <summary>
    /// The SearchCancelEventArgs2 bound, shared with the video progress handler, carries the Cancel
    /// flag that BlipTVParser reads after raising the event. This lets a handler skip an item or
    /// stop the search.
    /// </summary>
    public delegate void BeforeParserVideoSearchItemAddedEventHandler<E>(object sender, E e) where E : SearchCancelEventArgs2;
    public delegate void ParserPlaylistSearchErrorEventHandler<Arg>(object sender, Arg e) where Arg : ParserPlaylistSearchErrorEventArgs2;
    public delegate void ParserPlaylistSearchItemAddedEventHandler<Arg>(object sender, Arg e) where Arg : ParserSearchEventArgs2;
    public delegate void ParserPlaylistSearchProgressEventHandler<Arg>(object sender, Arg e) where Arg : ParserPlaylistSearchProgressEventArgs2;
    public delegate void ParserPlaylistSearchStartedEventHandler<Arg>(object sender, Arg e) where Arg : ParserSearchEventArgs2;
    public delegate void ParserPlaylistSearchStoppedEventHandler<Arg>(object sender, Arg e) where Arg : ParserSearchEventArgs2;
    public delegate void ParserPlaylistSearchSuccessfullEndedEventHandler<Arg>(object sender, Arg e) where Arg : ParserSearchEventArgs2;
    public delegate void ParserVideoSearchErrorEventHandler<E>(object sender, E e) where E : ParserSearchEventArgs2;
    public delegate void ParserVideoSearchItemAddedEventHandler<Args>(object sender, Args e) where Args : ParserSearchEventArgs2;
    public delegate void ParserVideoSearchProgressEventHandler<Args>(object sender, Args e) where Args : SearchCancelEventArgs2;
    public delegate void ParserVideoSearchStartedEventHandler<Args>(object sender, Args e) where Args : ParserVideoSearchStartedEventArgs2;
    public delegate void ParserVideoSearchStoppedEventHandler<Args>(object sender, Args e) where Args : ParserVideoSearchStoppedEventArgs2;
    public delegate void ParserVideoSearchSuccessfullEndedEventHandler<Args>(object sender, Args e) where Args : ParserSearchEventArgs2;
}
