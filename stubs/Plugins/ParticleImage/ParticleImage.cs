// Stand-in of Particle Image (AssetKits): the ParticleImage component, plain state (nothing is drawn).
using UnityEngine;

namespace AssetKits.ParticleImage
{
    public class ParticleImage : MonoBehaviour
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }
}
