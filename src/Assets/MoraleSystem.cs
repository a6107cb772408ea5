/// <summary>
/// Defines the modifiers a squad keeps in a list and sums each frame into its morale. Each kind
/// decides how a new modifier of the same kind and description merges into it, and how it fades
/// each frame. Timed ones keep their full value until their lifetime runs out, added ones decay
/// exponentially, capped ones clamp merged sums, and override ones take the newest value and never
/// fade. canBeRemoved flags any modifier whose value is exactly zero.
/// </summary>
public class MoraleSystem {
    public abstract class MoraleModifier {
        public float value { get; protected set; }
        public string description { get; protected set; }

        public abstract void combine(MoraleModifier bmm);

        public abstract void fadeModifier(float deltaTime);

        public MoraleModifier(float value, string description) {
            this.value = value;
            this.description = description;
        }
    }

    public class TimedMoraleModifier : MoraleModifier {
        public float liveTime { get; protected set; }

        /// <summary>
        /// A negative lifetime yields a zero-value modifier, which canBeRemoved drops on the next
        /// pass.
        /// </summary>
        public TimedMoraleModifier(float value, string description, float liveTime) : base(value, description) {
            this.liveTime = liveTime;
            if (this.liveTime < 0) {
                this.value = 0;
            }
        }

        /// <summary>
        /// Merging adds the other's lifetime to this one and leaves this value unchanged.
        /// </summary>
        public override void combine(MoraleModifier bmm) {
            if (bmm.GetType() != typeof(TimedMoraleModifier))
                return;

            liveTime += ((TimedMoraleModifier)bmm).liveTime;
        }

        public override void fadeModifier(float deltaTime) {
            liveTime -= deltaTime;

            if (liveTime < 0)
                value = 0;
        }
    }

    public class AddedMoraleModifier : MoraleModifier {
        public AddedMoraleModifier(float value, string description) : base(value, description) {
        }

        public override void combine(MoraleModifier bmm) {
            if (bmm.GetType() != typeof(AddedMoraleModifier))
                return;

            value += bmm.value;
        }

        /// <summary>
        /// Keeps 75% per second, so 10 becomes 7.5 after one second; the value snaps to zero once
        /// its magnitude falls below 0.1, so it can be removed.
        /// </summary>
        public override void fadeModifier(float deltaTime) {
            value = UnityEngine.Mathf.Pow(0.75f, deltaTime) * value;

            if (UnityEngine.Mathf.Abs(value) < 0.1f)
                value = 0;
        }
    }

    public class CappedAddedMoraleModifier : AddedMoraleModifier {
        protected float maxValue;
        public CappedAddedMoraleModifier(float value, string description, float maxValue) : base(value, description) {
            this.maxValue = maxValue;
        }
        /// <summary>
        /// The cap applies only when merging, since the constructor stores the value unclamped;
        /// value 8 with max 10 plus 5 gives 10.
        /// </summary>
        public override void combine(MoraleModifier bmm) {
            if (!(bmm is AddedMoraleModifier))
                return;

            value = UnityEngine.Mathf.Min(maxValue, value + bmm.value);
        }
    }


    public class OverrideMoraleModifier : MoraleModifier {
        public OverrideMoraleModifier(float value, string description) : base(value, description) {
        }

        public override void combine(MoraleModifier bmm) {
            value = bmm.value;
        }

        public override void fadeModifier(float deltaTime) {
        }
    }

    public static bool canBeRemoved(MoraleModifier m) {
        return m.value == 0;
    }
}
