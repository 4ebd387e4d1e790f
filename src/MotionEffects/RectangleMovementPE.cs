/*
 * Moves a width-by-height rectangle across the render area by one frame per call to
 * CalcRectMovement. It either slides the rectangle from edge to edge, straight or diagonally, or
 * makes it peek in from one edge, hold there and hide again. The caller owns the position through
 * the ref offsets. The instance keeps the last movement, a tick counter, the peekaboo state and a
 * sine phase between calls, so each animated rectangle needs its own instance, called once per
 * frame in order. The returned point adds a bounce and position shift that never feed back into
 * the stored offsets.
 */
namespace ZenriVel.Sequence.MotionEffects
{

    public class RectangleMovementPE
    {
        /// <summary>
        /// Names of the RectangleMovement values, boxed as objects. Because the members have no
        /// explicit values, index i names enum value i.
        /// </summary>
        internal static readonly object[] MovementNames = Enum.GetNames(typeof(RectangleMovement)).OfType<object>().ToArray();

        /// <summary>
        /// The four straight and four diagonal modes wrap around and pass through again. The
        /// peekaboo modes slide in from one edge and back out. none keeps the rectangle centred.
        /// </summary>
        public enum RectangleMovement
        {
            none, left, right, up, down, up_left, down_left, up_right, down_right, peekaboo_bottom,
            peekaboo_left, peekaboo_top, peekaboo_right,
        }

        /// <summary>
        /// Advances the animation by one frame and returns the rectangle's top-left corner. xOffset
        /// and yOffset carry the unbounced position between calls and are rewritten here. Speed 50
        /// crosses one travel span in eight calls. Bounce sets the sine amplitude and slows its
        /// rate. Position is a percent shift on the same axis as the bounce. peekABooHoldTime is
        /// how many calls a peekaboo stays fully shown or fully hidden.
        /// </summary>
        public SKPointI CalcRectMovement(IRenderParms renderParms, int width, int height,
            RectangleMovementPE.RectangleMovement move, int speed, int position, int bounce, int peekABooHoldTime,
            ref double xOffset, ref double yOffset, bool resetLocation = false, bool repeat = true)
        {
            int rHeight = renderParms.Height;
            int rWidth = renderParms.Width;

            // A full pass runs from fully outside one side to fully outside the other, so it
            // covers render size plus rectangle size. A peekaboo only slides in by the rectangle's
            // own size.
            int xMove = (move == RectangleMovement.peekaboo_left || move == RectangleMovement.peekaboo_right) ? width : rWidth + width;
            int yMove = (move == RectangleMovement.peekaboo_bottom || move == RectangleMovement.peekaboo_top) ? height : rHeight + height;

            // Counted on every call, before any reset, so the hold timers see one tick per frame.
            // A reset or a state change sets it back to 0.
            peekabooTicks++;
            double speedVal = speed / 50.0d;
            // At speed 50 each step is one eighth of the span. rWidth 100 and width 20 give xMove
            // 120 and a step of 15, so a pass takes eight calls; speed 100 halves that.
            double horizMoveAmount = (speedVal * xMove) / 8.0d;
            double vertMoveAmount = (speedVal * yMove) / 8.0d;

            // A change of mode forces a reset, since the stored offsets and peekaboo state were
            // built for the previous mode's path.
            bool wasChanged = move != lastMovement;
            lastMovement = move;

            double addYval = 0.0d;
            double addXval = 0.0d;

            resetLocation |= wasChanged; // reset if wasChanged is true

            if (resetLocation)
            {
                wiggleAngle = 0.0d;
                peekState = PeekState.start;
                peekabooTicks = 0;
            }
            else
            {
                // Sine phase for the bounce, where a larger bounce slows the wobble. Speed 50 with
                // bounce 50 adds 1.5 radians per call; with bounce 250 it adds 0.5.
                wiggleAngle += speedVal * 150.0d / (bounce + 50.0);
            }

            // done is reached only when repeat was false at the end of hiding, so a finished
            // peekaboo restarts only if a later call passes repeat true.
            if (repeat && peekState == PeekState.done)
            {
                peekState = PeekState.start;
            }

            // Bounce and position become fractions of the render size. Bounce 20 swings ±0.1 and
            // position 10 adds 0.1, so on a 200-pixel-high area a left pass sways up to 20 pixels
            // either side of a point 20 pixels off centre.
            double bounceVal = (bounce * 0.005d * Math.Sin(wiggleAngle)) + (position / 100.0d);
            // Offsets that centre the rectangle on the axis it is not travelling along.
            double xEasyCenter = (rWidth - width) / 2.0d;
            double yEasyCenter = (rHeight - height) / 2.0d;

            double diagonalLen = Math.Sqrt(rHeight * rHeight + rWidth * rWidth);
            // Direction perpendicular to the render area's diagonal. Subtracting π/2 again gives
            // the diagonal's own direction.
            double angle = Math.Atan2(rHeight, rWidth) + (Math.PI / 2.0);

            // A reset always places the rectangle at its entry point. Otherwise, with repeat
            // false, a rectangle that has left the area keeps its offsets and stays out of view.
            bool loopMovement = repeat || resetLocation;

            switch (move)
            {
                // Enters at xOffset = rWidth, just outside the far edge, and steps down until it
                // is below -width, fully outside the zero edge.
                case RectangleMovement.left:
                    if (xOffset < -width || resetLocation)
                    {
                        if (loopMovement)
                            xOffset = rWidth;
                    }
                    else
                        xOffset -= horizMoveAmount;

                    // The cross-axis offset is rewritten on every call, so it cannot drift; only
                    // the travel axis accumulates.
                    yOffset = yEasyCenter;
                    addYval = rHeight * bounceVal;
                    break;
                case RectangleMovement.right:
                    if (xOffset > rWidth || resetLocation)
                    {
                        if (loopMovement)
                            xOffset = -width;
                    }
                    else
                        xOffset += horizMoveAmount;

                    yOffset = yEasyCenter;
                    addYval = rHeight * bounceVal;
                    break;
                case RectangleMovement.up:
                    if (yOffset < -height || resetLocation)
                    {
                        if (loopMovement)
                            yOffset = rHeight;
                    }
                    else
                        yOffset -= vertMoveAmount;

                    xOffset = xEasyCenter;
                    addXval = rWidth * bounceVal;
                    break;
                case RectangleMovement.down:
                    if (yOffset > rHeight || resetLocation)
                    {
                        if (loopMovement)
                            yOffset = -height;
                    }
                    else
                        yOffset += vertMoveAmount;

                    xOffset = xEasyCenter;
                    addXval = rWidth * bounceVal;
                    break;
                // Diagonal modes move both axes on each call and restart from the opposite corner
                // as soon as either axis leaves. Both steps are an eighth of their own span at
                // speed 50, so from the corner both axes cross in about the same number of calls.
                case RectangleMovement.up_left:
                    if (xOffset < -width || yOffset < -height || resetLocation)
                    {
                        if (loopMovement)
                        {
                            xOffset = rWidth;
                            yOffset = rHeight;
                        }
                    }
                    else
                    {
                        xOffset -= horizMoveAmount;
                        yOffset -= vertMoveAmount;
                    }
                    // Offset along the perpendicular to the diagonal, negated. down_right travels
                    // the same line and uses the same term.
                    addXval = -(diagonalLen * bounceVal * Math.Cos(angle));
                    addYval = -(diagonalLen * bounceVal * Math.Sin(angle));
                    break;
                case RectangleMovement.up_right:
                    if (xOffset > rWidth || yOffset < -height || resetLocation)
                    {
                        if (loopMovement)
                        {
                            xOffset = -width;
                            yOffset = rHeight;
                        }
                    }
                    else
                    {
                        xOffset += horizMoveAmount;
                        yOffset -= vertMoveAmount;
                    }
                    // Angle minus π/2 is the diagonal's own angle, so the offset lies along the
                    // diagonal. down_left uses the same term.
                    addXval = diagonalLen * bounceVal * Math.Cos(angle - (Math.PI / 2.0));
                    addYval = diagonalLen * bounceVal * Math.Sin(angle - (Math.PI / 2.0));
                    break;
                case RectangleMovement.down_left:
                    if (xOffset < -width || yOffset > rHeight || resetLocation)
                    {
                        if (loopMovement)
                        {
                            xOffset = rWidth;
                            yOffset = -height;
                        }
                    }
                    else
                    {
                        xOffset -= horizMoveAmount;
                        yOffset += vertMoveAmount;
                    }
                    addXval = diagonalLen * bounceVal * Math.Cos(angle - (Math.PI / 2.0));
                    addYval = diagonalLen * bounceVal * Math.Sin(angle - (Math.PI / 2.0));
                    break;
                case RectangleMovement.down_right:
                    if (xOffset > rWidth || yOffset > rHeight || resetLocation)
                    {
                        if (loopMovement)
                        {
                            xOffset = -width;
                            yOffset = -height;
                        }
                    }
                    else
                    {
                        xOffset += horizMoveAmount;
                        yOffset += vertMoveAmount;
                    }
                    addXval = -(diagonalLen * bounceVal * Math.Cos(angle));
                    addYval = -(diagonalLen * bounceVal * Math.Sin(angle));
                    break;
                // Peekaboo cycle: start jumps outside and begins revealing, revealing slides in
                // until flush and clamps, and shown holds. Hiding then slides out, and the cycle
                // holds in hidden or stops in done. No case handles done, so the offset simply
                // stays where hiding left it.
                case RectangleMovement.peekaboo_bottom:
                    switch (peekState)
                    {
                        case PeekState.start:
                            // rHeight puts the rectangle fully outside at the far edge, and
                            // rHeight - height is flush with that edge.
                            yOffset = rHeight;
                            SetPeekState(RectangleMovementPE.PeekState.revealing);
                            break;
                        case PeekState.hidden:
                            yOffset = rHeight;
                            CheckPeekTicks(PeekState.revealing, peekABooHoldTime);
                            break;
                        case PeekState.revealing:
                            // vertMoveAmount here is based on the rectangle's height alone, so
                            // speed 50 reveals it in eight calls.
                            yOffset -= vertMoveAmount;
                            if (yOffset <= (rHeight - height))
                            {
                                yOffset = (rHeight - height);
                                SetPeekState(RectangleMovementPE.PeekState.shown);
                            }
                            break;
                        case PeekState.shown:
                            yOffset = rHeight - height;
                            CheckPeekTicks(PeekState.hiding, peekABooHoldTime);
                            break;
                        case PeekState.hiding:
                            yOffset += vertMoveAmount;
                            // Not clamped on the way out. The hidden state sets yOffset back to
                            // rHeight on the following call.
                            if (yOffset >= rHeight)
                            {
                                SetPeekState(repeat ? PeekState.hidden : PeekState.done);
                            }
                            break;
                    }
                    // The cross axis is centred and carries the bounce, as in the straight modes.
                    xOffset = (xEasyCenter);
                    addXval = rWidth * bounceVal;
                    break;
                case RectangleMovement.peekaboo_top:
                    switch (peekState)
                    {
                        case PeekState.start:
                            // -height puts the rectangle fully outside at the zero edge, and 0 is
                            // flush with it. The two horizontal peekaboo modes mirror this on x.
                            yOffset = -height;
                            SetPeekState(RectangleMovementPE.PeekState.revealing);
                            break;
                        case PeekState.hidden:
                            yOffset = -height;
                            CheckPeekTicks(PeekState.revealing, peekABooHoldTime);
                            break;
                        case PeekState.revealing:
                            yOffset += vertMoveAmount;
                            if (yOffset >= 0)
                            {
                                yOffset = 0;
                                SetPeekState(RectangleMovementPE.PeekState.shown);
                            }
                            break;
                        case PeekState.shown:
                            yOffset = 0;
                            CheckPeekTicks(PeekState.hiding, peekABooHoldTime);
                            break;
                        case PeekState.hiding:
                            yOffset -= vertMoveAmount;
                            if (yOffset <= -height)
                            {
                                SetPeekState(repeat ? PeekState.hidden : PeekState.done);
                            }
                            break;
                    }
                    xOffset = xEasyCenter;
                    addXval = rWidth * bounceVal;
                    break;
                case RectangleMovement.peekaboo_left:
                    switch (peekState)
                    {
                        case PeekState.start:
                            xOffset = -width;
                            SetPeekState(RectangleMovementPE.PeekState.revealing);
                            break;
                        case PeekState.hidden:
                            xOffset = -width;
                            CheckPeekTicks(PeekState.revealing, peekABooHoldTime);
                            break;
                        case PeekState.revealing:
                            xOffset += horizMoveAmount;
                            if (xOffset >= 0)
                            {
                                xOffset = 0;
                                SetPeekState(RectangleMovementPE.PeekState.shown);
                            }
                            break;
                        case PeekState.shown:
                            xOffset = 0;
                            CheckPeekTicks(PeekState.hiding, peekABooHoldTime);
                            break;
                        case PeekState.hiding:
                            xOffset -= horizMoveAmount;
                            if (xOffset <= -width)
                            {
                                SetPeekState(repeat ? PeekState.hidden : PeekState.done);
                            }
                            break;
                    }
                    yOffset = yEasyCenter;
                    addYval = rHeight * bounceVal;
                    break;
                case RectangleMovement.peekaboo_right:
                    switch (peekState)
                    {
                        case PeekState.start:
                            xOffset = rWidth;
                            SetPeekState(RectangleMovementPE.PeekState.revealing);
                            break;
                        case PeekState.hidden:
                            xOffset = rWidth;
                            CheckPeekTicks(PeekState.revealing, peekABooHoldTime);
                            break;
                        case PeekState.revealing:
                            xOffset -= horizMoveAmount;
                            if (xOffset <= (rWidth - width))
                            {
                                xOffset = (rWidth - width);
                                SetPeekState(RectangleMovementPE.PeekState.shown);
                            }
                            break;
                        case PeekState.shown:
                            xOffset = rWidth - width;
                            CheckPeekTicks(PeekState.hiding, peekABooHoldTime);
                            break;
                        case PeekState.hiding:
                            xOffset += horizMoveAmount;
                            if (xOffset >= rWidth)
                            {
                                SetPeekState(repeat ? PeekState.hidden : PeekState.done);
                            }
                            break;
                    }
                    yOffset = yEasyCenter;
                    addYval = rHeight * bounceVal;
                    break;
                // none, and any value not listed above: the rectangle is centred with only a
                // bounce on y.
                default:
                    xOffset = xEasyCenter;
                    yOffset = yEasyCenter;
                    addYval = rHeight * bounceVal;
                    break;
            }
            // The bounce is added only here, so it never accumulates in the ref offsets.
            // Convert.ToInt32 rounds to the nearest integer, with halves going to even, and throws
            // OverflowException outside int range.
            return new SKPointI(Convert.ToInt32(xOffset + addXval), Convert.ToInt32(yOffset + addYval));
        }

        /// <summary>
        /// start passes straight into revealing and done is terminal; hidden and shown are the
        /// timed holds.
        /// </summary>
        private enum PeekState
        {
            start, hidden, revealing, shown, hiding, done
        }

        /// <summary>
        /// Starts as none, so the first call with any other mode counts as a change and resets.
        /// </summary>
        private RectangleMovement lastMovement = RectangleMovement.none;
        /// <summary>
        /// Calls since the last peekaboo state change or reset.
        /// </summary>
        private int peekabooTicks;
        private PeekState peekState = PeekState.start;

        /// <summary>
        /// Bounce phase in radians. It grows without bound and returns to 0 only on a reset.
        /// </summary>
        private double wiggleAngle;

        /// <summary>
        /// With a hold of 3, the state advances on the third call spent in it; with 0 or less, on
        /// the first.
        /// </summary>
        private void CheckPeekTicks(PeekState nextState, int peekABooHoldTime)
        {
            if (peekabooTicks >= peekABooHoldTime)
                SetPeekState(nextState);
        }

        /// <summary>
        /// Every transition restarts the hold counter.
        /// </summary>
        private void SetPeekState(PeekState newState)
        {
            peekState = newState;
            peekabooTicks = 0;
        }


    }
}
