/*
 * MonoBehaviour base for video ad controllers; Load, Click, Play, Pause and SetVolume do nothing
 * until a subclass overrides them.
 */
using UnityEngine;

namespace PridaDex
{
    public class VideoAdCtrlBase : MonoBehaviour
    {
        public virtual void Load(VastParser vast)
        {

        }

        public virtual void Click(bool vrEnabled)
        {

        }

        public virtual void Play()
        {

        }

        public virtual void Pause()
        {

        }

        public virtual void SetVolume(float volume)
        {

        }
    }
}
