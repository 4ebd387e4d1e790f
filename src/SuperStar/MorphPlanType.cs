using System;

namespace ZenriVel.Sequence.SuperStar
{
    /// <summary>
    /// Immutable plan for one morph from State1 to State2 between StartTime and EndTime. It carries
    /// the ramp, ids, layer and transparency needed to render it.
    /// </summary>
    public class MorphPlanType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MorphPlanType"/> class.
        /// </summary>
        /// <param name="startTime">The start time in centiseconds.</param>
        /// <param name="endTime">The end time in centiseconds.</param>
        /// <param name="state1">The initial StateType.</param>
        /// <param name="state2">The final StateType.</param>
        /// <param name="ramp">The ramps for colors, etc.</param>
        /// <param name="uniqueId">The id of this morph for selections.</param>
        /// <param name="groupUniqueId">The group of which this is a member.</param>
        /// <param name="containerMaskId">The id of the mask applied by this container.</param>
        /// <param name="layerInfoKey">Unique id that ties the this morph to the layerInfo dictionary.</param>
        /// <param name="wrapAroundType">Indicates how go from x2 back to x1.</param>
        /// <param name="isVisEffect">if set to <c>true</c> indicates that this morph was addeded by an effect and cannot be edited.</param>
        /// <param name="layer">The layer.</param>
        /// <param name="acceleration">Signed percentage.</param>
        /// <param name="transparency">How to add colors when they are in the same pixel.</param>
        /// <param name="showEntireHeadAtStart">if set to <c>true</c> show the whole morph in iteration 0.</param>
        /// <param name="clipRectangle">The clip rectangle.</param>
        public MorphPlanType(int startTime, int endTime, StateType state1, StateType state2, 
            RampType ramp, int uniqueId, int groupUniqueId, short containerMaskId, short layerInfoKey,
            WrapAroundTypeEnum wrapAroundType, bool isVisEffect, short layer, short acceleration, byte transparency,
             bool showEntireHeadAtStart, ClipRectangleType clipRectangle)
        {
            StartTime = startTime;
            EndTime = endTime;
            State1 = state1;
            State2 = state2;
            Ramp = ramp;
            UniqueId = uniqueId;
            GroupUniqueId = groupUniqueId;
            ContainerMaskId = containerMaskId;
            LayerInfoKey = layerInfoKey;
            WrapAroundType = wrapAroundType;
            IsVisEffect = isVisEffect;
            Layer = layer;
            Acceleration = acceleration;
            Transparency = transparency;
            ShowEntireHeadAtStart = showEntireHeadAtStart;
            ClipRectangle = clipRectangle;
            // The size is computed once here from the two states. Every property is get-only, so
            // it cannot go stale.
            ElementsSize = GetElementSize(state1, state2);
        }

        public int ElementsSize { get; }

        public int StartTime { get; }
        public int EndTime { get; }
        public StateType State1 { get; }
        public StateType State2 { get; }
        public RampType Ramp { get; }
        public int UniqueId { get; }
        public int GroupUniqueId { get; }
        public short ContainerMaskId { get; }
        public short LayerInfoKey { get; }
        public WrapAroundTypeEnum WrapAroundType { get; }
        public bool IsVisEffect { get; }
        public short Layer { get; }
        public short Acceleration { get; }
        public byte Transparency { get; }
        public bool ShowEntireHeadAtStart { get; }
        public ClipRectangleType ClipRectangle { get; }

        /// <summary>
        /// Gets the size of the head in pixels
        /// </summary>
        /// <param name="state1">The state1.</param>
        /// <param name="state2">The state2.</param>
        /// <returns></returns>
        public static int GetElementSize(StateType state1, StateType state2)
        {
            // The size is the largest distance any single corner coordinate travels, measured
            // separately on X1, Y1, X2 and Y2.
            int size = Math.Abs(state2.X1 - state1.X1);
            int tempSize = Math.Abs(state2.Y1 - state1.Y1);
            if (size < tempSize)
            {
                size = tempSize;
            }
            tempSize = Math.Abs(state2.X2 - state1.X2);
            if (size < tempSize)
            {
                size = tempSize;
            }
            tempSize = Math.Abs(state2.Y2 - state1.Y2);
            if (size < tempSize)
            {
                size = tempSize;
            }
            // One is added so that the count includes both end positions. For example, X1 moving
            // from 2 to 7 with smaller moves elsewhere gives 5 + 1 = 6. A morph whose states are
            // equal has size 1, never 0.
            return ++size;
        }
    }
}
