using System;
using System.Windows;
using PanaceaLib.Media;

namespace Panacea.MediaPlayer
{
    public class MediaPlayerContainer : IMediaPlayerContainer
    {
        public MediaPlayerContainer(Window window)
        {
        }

        public bool IsPlaying { get; private set; }
        public IMediaChannel CurrentScreencastedChannel { get; private set; }
        public MediaRequest CurrentScreencastedRequest { get; private set; }

        public void Play(MediaRequest request)
        {
            throw new NotImplementedException();
        }

        public void Stop()
        {
            throw new NotImplementedException();
        }

        public void UpdateScreenCast()
        {
            throw new NotImplementedException();
        }

        public void Next(IMediaRequestCreator creator)
        {
            throw new NotImplementedException();
        }

        public void Previous(IMediaRequestCreator creator)
        {
            throw new NotImplementedException();
        }
    }
}
