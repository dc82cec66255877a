namespace PanaceaLib.Media
{
    public interface IMediaChannel
    {
        string Name { get; }
        string Url { get; }
    }

    /// <summary>
    ///     Whoever asked to play a request; it knows what comes next and before.
    /// </summary>
    public interface IMediaRequestCreator
    {
        MediaRequest Next(MediaRequest current);
        MediaRequest Previous(MediaRequest current);
    }

    public class MediaRequest
    {
        public IMediaChannel Channel { get; set; }
        public IMediaRequestCreator Creator { get; set; }
        public bool AllowNavigation { get; set; }
    }

    public interface IMediaPlayerContainer
    {
        bool IsPlaying { get; }
        IMediaChannel CurrentScreencastedChannel { get; }
        MediaRequest CurrentScreencastedRequest { get; }

        /// <summary>
        ///     Plays a request full screen, or on the paired terminal when one is bound.
        /// </summary>
        void Play(MediaRequest request);

        void Stop();
    }
}
