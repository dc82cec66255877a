using System;

namespace PanaceaLib
{
    /// <summary>
    ///     A page shown with a short fade.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AnimatableAttribute : Attribute
    {
    }
}
