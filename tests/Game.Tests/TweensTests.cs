using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TweensTests : World
    {
        [Fact]
        public void PositionTweenWaitsItsDelayFollowsItsEasingAndFinishes()
        {
            Transform box = Make("Box").transform;
            bool finished = false;

            // inQuad with a 0.5 s delay over 1 s. Nothing moves for 0.45 s. At 1 s, halfway, x =
            // 0.5² × 10 = 2.5, with 0.4 allowed for frame timing.
            Tweens.PlayTweenPosition(box, new Vector3(10f, 0f, 0f), 0.5f, 1f, Tweens.EasingMode.inQuad, () => finished = true);
            Engine.Run(0.45f);
            Assert.Equal(0f, box.position.x);

            Engine.Run(0.55f);
            Assert.InRange(box.position.x, 2.5f - 0.4f, 2.5f + 0.4f);
            Assert.False(finished);

            // 1.6 s in total, past the 1.5 s end, so the target is exact and the callback has run.
            Engine.Run(0.6f);
            Assert.Equal(new Vector3(10f, 0f, 0f), box.position);
            Assert.True(finished);
        }

        [Fact]
        public void ColorTweenOnARendererReachesItsColour()
        {
            Renderer renderer = Make("Quad", typeof(MeshRenderer)).GetComponent<Renderer>();
            renderer.material.color = Color.black;
            bool finished = false;

            // outQuad at halfway: 1 − (1 − 0.5)² = 0.75 of the way from black to white.
            Tweens.PlayTweenColor(renderer, Color.white, 0f, 1f, Tweens.EasingMode.outQuad, () => finished = true);
            Engine.Run(0.5f);
            Assert.InRange(renderer.material.color.r, 0.75f - 0.05f, 0.75f + 0.05f);

            Engine.Run(0.6f);
            Assert.Equal(Color.white, renderer.material.color);
            Assert.True(finished);
        }

        [Fact]
        public void VolumeTweenFadesToItsVolume()
        {
            AudioSource source = Make("Music", typeof(AudioSource)).GetComponent<AudioSource>();
            source.volume = 1f;
            bool finished = false;

            // inQuad from 1 to 0 over 2 s. At 1 s the eased fraction is 0.25, leaving a volume of
            // 0.75.
            Tweens.PlayTweenVolume(source, 0f, 2f, Tweens.EasingMode.inQuad, () => finished = true);
            Engine.Run(1f);
            Assert.InRange(source.volume, 0.75f - 0.03f, 0.75f + 0.03f);

            Engine.Run(1.1f);
            Assert.Equal(0f, source.volume);
            Assert.True(finished);
        }

        [Fact]
        public void StopTweensStopsATransformsTweens()
        {
            Transform box = Make("Box").transform;
            bool finished = false;

            Tweens.PlayTweenPosition(box, new Vector3(0f, 10f, 0f), 0f, 1f, Tweens.EasingMode.outQuad, () => finished = true);
            Engine.Run(0.3f);
            float y = box.position.y;
            Assert.True(y > 0f);

            // Stopping leaves the box where it is and never calls the completion callback.
            Tweens.StopTweens(box);
            Engine.Run(1f);
            Assert.Equal(y, box.position.y);
            Assert.False(finished);
        }
    }
}
