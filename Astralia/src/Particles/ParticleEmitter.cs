using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using Toolkit;

namespace Astralia.Particles
{
    /// <summary>
    /// One stream of particles of a <see cref="ParticleEffect"/>: its settings as read from the
    /// effect file, and the particles it has alive. Angles in the file are in degrees.
    /// </summary>
    internal sealed class ParticleEmitter
    {
        private string spriteName;
        private BlendState blendState;
        private int burst;
        private float rate;
        private float spacing;
        private float duration;
        private float lifeMin, lifeMax;
        private float speedMin, speedMax;
        private float direction;
        private float spread;
        private float acceleration;
        private float angularVelocity;
        private float scaleMin, scaleMax, scaleDeltaPerSecond;
        private float opacity, opacityDeltaPerSecond;
        private Color tint;

        private Texture2D texture;
        private Rectangle sourceRectangle;
        private Vector2 origin;

        private List<Particle> particles = new List<Particle>();
        private Stack<Particle> freeParticles = new Stack<Particle>();
        private bool emitting;
        private bool burstPending;
        private float elapsed;
        private float pending;

        /// <summary>
        /// Reads the attributes of an <c>Emitter</c> element; only <c>Sprite</c> is required.
        /// Sprite (sprite sheet name), BlendMode (Alpha or Additive), Burst (particles at start),
        /// Rate (particles per second), Spacing (world units moved per particle, for effects that
        /// follow a body), Duration (seconds of streaming, 0 = until stopped), LifeMin/LifeMax
        /// (seconds), SpeedMin/SpeedMax, Direction and Spread (degrees; the spread is the whole
        /// width of the cone), Acceleration (along the particle's direction), Spin (degrees per
        /// second), ScaleMin/ScaleMax, ScaleDelta (per second), Opacity, OpacityDelta (per
        /// second), Tint ("R G B").
        /// </summary>
        public static ParticleEmitter FromXml(XElement element)
        {
            var emitter = new ParticleEmitter();
            emitter.spriteName = (string) element.Attribute("Sprite");

            string blendMode = (string) element.Attribute("BlendMode") ?? "Alpha";
            if (blendMode.Equals("Additive", StringComparison.OrdinalIgnoreCase)) emitter.blendState = BlendState.Additive;
            else emitter.blendState = BlendState.NonPremultiplied;

            emitter.burst = (int) Read(element, "Burst", 0);
            emitter.rate = Read(element, "Rate", 0);
            emitter.spacing = Read(element, "Spacing", 0);
            emitter.duration = Read(element, "Duration", 0);
            emitter.lifeMin = Read(element, "LifeMin", 1);
            emitter.lifeMax = Read(element, "LifeMax", emitter.lifeMin);
            emitter.speedMin = Read(element, "SpeedMin", 0);
            emitter.speedMax = Read(element, "SpeedMax", emitter.speedMin);
            emitter.direction = MathHelper.ToRadians(Read(element, "Direction", 0));
            emitter.spread = MathHelper.ToRadians(Read(element, "Spread", 360));
            emitter.acceleration = Read(element, "Acceleration", 0);
            emitter.angularVelocity = MathHelper.ToRadians(Read(element, "Spin", 0));
            emitter.scaleMin = Read(element, "ScaleMin", 1);
            emitter.scaleMax = Read(element, "ScaleMax", emitter.scaleMin);
            emitter.scaleDeltaPerSecond = Read(element, "ScaleDelta", 0);
            emitter.opacity = Read(element, "Opacity", 1);
            emitter.opacityDeltaPerSecond = Read(element, "OpacityDelta", 0);
            emitter.tint = ReadColor((string) element.Attribute("Tint") ?? "255 255 255");
            return emitter;
        }

        private static float Read(XElement element, string name, float defaultValue)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? defaultValue : float.Parse(attribute.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "R G B", each 0 to 255.
        /// </summary>
        private static Color ReadColor(string value)
        {
            string[] parts = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return new Color(int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(parts[1], CultureInfo.InvariantCulture),
                             int.Parse(parts[2], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A copy of the settings with no particles.
        /// </summary>
        public ParticleEmitter Clone()
        {
            var clone = (ParticleEmitter) MemberwiseClone();
            clone.particles = new List<Particle>();
            clone.freeParticles = new Stack<Particle>();
            return clone;
        }

        public void Initialize(SpriteSheet spriteSheet)
        {
            texture = spriteSheet.Texture;
            sourceRectangle = spriteSheet.SourceRectangle(spriteSheet.GetIndex(spriteName));
            origin = new Vector2(sourceRectangle.Width / 2f, sourceRectangle.Height / 2f);
        }

        public bool Alive
        {
            get { return emitting || particles.Count > 0; }
        }

        public void Reset()
        {
            Kill();
            emitting = true;
            burstPending = true;
            elapsed = 0;
            pending = 0;
        }

        public void StopEmitting()
        {
            emitting = false;
        }

        public void Kill()
        {
            emitting = false;
            for (int i = 0; i < particles.Count; i++)
            {
                freeParticles.Push(particles[i]);
            }
            particles.Clear();
        }

        /// <summary>
        /// Ages and moves the particles, then emits: the burst once, then the stream spread evenly
        /// along the way the emitter went this frame, from <paramref name="from"/> to
        /// <paramref name="to"/>. The stream counts by distance (one particle per Spacing) when
        /// <paramref name="byDistance"/> is set and the emitter has a spacing, otherwise by time
        /// (Rate per second). An emitter with neither stops after its burst.
        /// </summary>
        public void Update(float elapsedTime, Vector2 from, Vector2 to, float heading, bool byDistance)
        {
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle particle = particles[i];
                particle.TimeRemaining -= elapsedTime;
                if (particle.TimeRemaining <= 0)
                {
                    particles[i] = particles[particles.Count - 1];
                    particles.RemoveAt(particles.Count - 1);
                    freeParticles.Push(particle);
                }
                else
                {
                    particle.Update(elapsedTime, angularVelocity, scaleDeltaPerSecond, opacityDeltaPerSecond);
                }
            }

            if (!emitting) return;

            if (burstPending)
            {
                burstPending = false;
                for (int i = 0; i < burst; i++)
                {
                    Emit(to, heading);
                }
            }

            if (rate <= 0 && spacing <= 0)
            {
                emitting = false;
                return;
            }

            if (byDistance && spacing > 0)
            {
                pending += Vector2.Distance(from, to) / spacing;
            }
            else
            {
                pending += rate * elapsedTime;
            }

            int count = (int) pending;
            pending -= count;
            for (int i = 1; i <= count; i++)
            {
                Emit(Vector2.Lerp(from, to, i / (float) count), heading);
            }

            elapsed += elapsedTime;
            if (duration > 0 && elapsed >= duration)
            {
                emitting = false;
            }
        }

        private void Emit(Vector2 position, float heading)
        {
            Particle particle = freeParticles.Count > 0 ? freeParticles.Pop() : new Particle();
            float angle = heading + direction + RandomMath.RandomBetween(-spread / 2, spread / 2);
            Vector2 unit = angle.CreateVector2(1);
            particle.Position = position;
            particle.Velocity = unit * RandomMath.RandomBetween(speedMin, speedMax);
            particle.Acceleration = unit * acceleration;
            particle.TimeRemaining = RandomMath.RandomBetween(lifeMin, lifeMax);
            particle.Rotation = RandomMath.RandomBetween(0, MathHelper.TwoPi);
            particle.Scale = RandomMath.RandomBetween(scaleMin, scaleMax);
            particle.Opacity = opacity;
            particles.Add(particle);
        }

        /// <summary>
        /// Draws the particles if this emitter uses the given blend state (alpha emitters go with
        /// BlendState.NonPremultiplied, additive ones with BlendState.Additive). The tint stays
        /// non-premultiplied, with the particle's opacity in its alpha.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, BlendState blendMode)
        {
            if (blendMode != blendState) return;

            for (int i = 0; i < particles.Count; i++)
            {
                Particle particle = particles[i];
                var color = new Color(tint.R, tint.G, tint.B, (int) (tint.A * particle.Opacity));
                spriteBatch.Draw(texture, particle.Position, sourceRectangle, color, particle.Rotation, origin,
                                 particle.Scale, SpriteEffects.None, 0);
            }
        }
    }
}
