// Stand-in of Unity's scene components that the game's scripts touch (Camera, Canvas, Terrain, sprites, particles,
// parent constraints): not Unity's code. There is no renderer: these keep their settings; the terrain answers its
// height; a parent constraint keeps its sources and weights.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour { }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
    }

    public sealed class Terrain : Behaviour
    {
        internal Func<float, float, float> height = (x, z) => 0f;
        // the terrain's height at the world position, relative to the terrain's own position
        public float SampleHeight(Vector3 worldPosition) => height(worldPosition.x, worldPosition.z);
    }

    public sealed class ParticleSystem : Component
    {
        [NonSerialized] int plays;
        public void Play() { plays++; }
    }

    public sealed class Sprite : Object { }

    public class Renderer : Component { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }
}

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform;
        public float weight;
    }

    public sealed class ParentConstraint : Behaviour
    {
        public bool constraintActive;
        public float weight = 1f;
        List<ConstraintSource> sources = new List<ConstraintSource>();

        public int AddSource(ConstraintSource source)
        {
            sources.Add(source);
            return sources.Count - 1;
        }
        public void RemoveSource(int index) => sources.RemoveAt(index);
        public void GetSources(List<ConstraintSource> sources)
        {
            sources.Clear();
            sources.AddRange(this.sources);
        }
    }
}
