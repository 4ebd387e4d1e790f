/*
 * Holds the immutable layout and track settings of a SuperStar sequence grid and turns them into
 * coordinate and clip bounds for effects. BaseLayoutType combines the main layout, the CCR layout,
 * the visualization flag and the track attributes. GetClipLimits first asks GetXCordYCordLimits
 * for default upper bounds, swaps in a manual clip rectangle when one is set, then clamps the
 * result. The smaller types carry DMX addressing, channel counts, clip rectangles, and line
 * endpoints with a color for a single state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using SkiaSharp;


namespace ZenriVel.Sequence.SuperStar
{
    public struct LayoutType
    {
        /// <summary>
        /// The incoming sequence is copied into a new list, so later changes to the caller's
        /// collection do not reach the layout. All other properties keep their defaults unless set
        /// by an object initializer. A default-constructed struct has a null seqRowColorAttrs.
        /// </summary>
        public LayoutType(IEnumerable<SeqRowColorAttrType> seqRowColorAttr)
        {
            seqRowColorAttrs = new List<SeqRowColorAttrType>(seqRowColorAttr);
        }

        public int nbrOfRibbons { get; init; }
        public int nbrOfSeqRows { get; init; }
        public int nbrOfMatrixRows { get; init; }
        public bool fullLengthMatrixRowPixelsReversed { get; init; }
        public int nbrOfVisCCRRows { get; init; }
        public int nbrOfVisChannels { get; init; }
        public IReadOnlyCollection<SeqRowColorAttrType> seqRowColorAttrs { get; init; }
        public int type { get; init; }
        public bool ribbonsVertical { get; init; }
        public bool ribbonOrgAtTopOrLeft { get; init; }
        public int shape { get; init; }
        public int length { get; init; }
        public int physicalPixelsPerRibbon { get; init; }
        public int logicalPixelsPerRibbon { get; init; }
    }

    public record OrgExtType(int xOrg, int yOrg, int xExt, int yExt);
    public record PixelMultiplierType(bool enable, OrgExtType source, OrgExtType dest);
    /// <summary>
    /// Every value is taken in the constructor and can only be replaced through init.
    /// GetWrapAroundType reads wrapAround, and only in visualization mode.
    /// </summary>
    public struct TrackAttrsType
    {
        public TrackAttrsType(int marginSize, int sortType, TrackAttrsOrientationEnum orientation, int maxLength, bool wrapAround, bool scrunchFlag, int maxDetectionRows, PixelMultiplierType pixelMultiplier)
        {
            this.marginSize = marginSize;
            this.sortType = sortType;
            this.orientation = orientation;
            this.maxLength = maxLength;  
            this.wrapAround = wrapAround;   
            this.scrunchFlag = scrunchFlag;   
            this.maxDetectionRows = maxDetectionRows; 
            this.pixelMultiplier = pixelMultiplier;
        }

        public int marginSize { get; init; }
        public int sortType { get; init; }
        public TrackAttrsOrientationEnum orientation { get; init; }
        public int maxLength { get; init; }
        public bool wrapAround { get; init; }
        public bool scrunchFlag { get; init; }
        public int maxDetectionRows { get; init; }
        public PixelMultiplierType pixelMultiplier { get; init; }
    }


    public class CCRModeDMXType
    {
        /// <summary>
        /// Outside visualization mode, GetXCordYCordLimits tests isDMX and stringPixelLength, and
        /// GetClipLimits tests isDMX alone.
        /// </summary>
        public CCRModeDMXType(bool isDMX, int universe, int channel, DMXAddressingSchemeEnum dmxAddressingScheme, int rallerexPixelLength, int dmxPixelLength, int stringPixelLength)
        {
            this.isDMX = isDMX;
            this.universe=universe;
            this.channel = channel;
            this.dmxAddressingScheme = dmxAddressingScheme;
            this.rallerexPixelLength=rallerexPixelLength;
            this.dmxPixelLength = dmxPixelLength;
            this.stringPixelLength = stringPixelLength;
        }

        public bool isDMX { get; init; }
        public int universe { get; init; }
        public int channel { get; init; }
        public DMXAddressingSchemeEnum dmxAddressingScheme { get; init; }
        public int rallerexPixelLength { get; init; }
        public int dmxPixelLength { get; init; }
        public int stringPixelLength { get; init; }
    }


    public record struct ChannelVariablesType(int starChannelOrg, int ribbonChannelOrg, int channelsPerPixel, int channelsPerRibbon, int channelsPerSeqRow, int totalChannels);
    public class BaseLayoutType
    {
        // General stuff
        public ChannelVariablesType channelVariables { get; init; }
        public int previousNbrOfSeqRows { get; init; }
        public LayoutType layout { get; init; }
        public LayoutType ccrLayout { get; init; }
        public bool largeGrid { get; init; }
        public SKSizeI largeGridDim { get; init; }
        public string importedImageFilePath { get; init; }
        public bool allRGB { get; init; }
        public bool supFileMayHaveStarScenes { get; init; }
        public bool visualizationMode { get; init; }
        public string visualizationFilePath { get; init; }
        public string visualizationForPlayingFilePath { get; init; }
        public bool visualizationFilePathsSame { get; init; }
        public string peVisualizationFilePath { get; init; }
        public bool useRowVisualizationForStandardEffects { get; init; }
        public TrackAttrsType trackAttrs { get; init; }

        /// <summary>
        /// The x limit is the sequence row count, or the matrix row count in visualization mode
        /// when entireGrid is false. The y limit defaults to the layout's physical pixels per
        /// ribbon.
        /// </summary>
        public void GetXCordYCordLimits(bool entireGrid, CCRModeDMXType ccrModeDMX, out int xCordLimit, out int yCordLimit)
        {
            xCordLimit = layout.nbrOfSeqRows;
            if ((visualizationMode) && (!entireGrid))
            {
                xCordLimit = layout.nbrOfMatrixRows;
            }
            yCordLimit = layout.physicalPixelsPerRibbon;
            if (!visualizationMode)
            {
                // Outside visualization mode, DMX output or a string longer than a full ribbon
                // switches the y limit to a fixed constant. The choice between the full and half
                // constant follows ccrLayout.length, not layout.length.
                if (ccrModeDMX.isDMX || ccrModeDMX.stringPixelLength > SuperStarRenderer.FULL_NBR_OF_RIBBON_PIXELS)
                {
                    if (ccrLayout.length == SuperStarRenderer.LAYOUT_LENGTH_FULL)
                    {
                        yCordLimit = SuperStarRenderer.FULL_NBR_OF_RIBBON_PIXELS;
                    }
                    else
                    {
                        yCordLimit = SuperStarRenderer.HALF_NBR_OF_RIBBON_PIXELS;
                    }
                }
            }                
        }

        /// <summary>
        /// Side wrap-around needs both visualization mode and the track's wrapAround flag. In any
        /// other combination the result is NONE.
        /// </summary>
        public WrapAroundTypeEnum GetWrapAroundType()
        {
            if ((visualizationMode) && (trackAttrs.wrapAround))
            {
                return WrapAroundTypeEnum.SIDE;
            }
            return WrapAroundTypeEnum.NONE;
        }

        public void GetClipLimits(ClipRectangleType effectClipRectangle, CCRModeDMXType ccrModeDMX, bool useEntireGridForNonManualClip, out int clipLowerLimitX, out int clipLowerLimitY, out int clipUpperLimitX, out int clipUpperLimitY)
        {
            int horzMatrixLimit = layout.nbrOfSeqRows;
            int maxLen = layout.physicalPixelsPerRibbon;
            // Only DMX outside visualization mode widens the y cap to a full ribbon. A long
            // non-DMX string raises the default y limit but is still capped at the layout's
            // physical pixels below.
            if ((!visualizationMode) && (ccrModeDMX.isDMX))
            {
                maxLen = SuperStarRenderer.FULL_NBR_OF_RIBBON_PIXELS;
            }

            clipLowerLimitX = 0;
            clipLowerLimitY = 0;
            // These defaults act as the upper bounds only when no manual clip is set. For that
            // reason, useEntireGridForNonManualClip has no effect on a manual clip.
            GetXCordYCordLimits(useEntireGridForNonManualClip, ccrModeDMX, out clipUpperLimitX, out clipUpperLimitY);
            // A manual rectangle replaces all four limits as given. Pt1 is not checked against
            // Pt2, so a lower limit can end up above its upper limit.
            if (effectClipRectangle.ManualClip == true)
            {
                clipLowerLimitX = effectClipRectangle.Pt1.X;
                clipLowerLimitY = effectClipRectangle.Pt1.Y;
                clipUpperLimitX = effectClipRectangle.Pt2.X;
                clipUpperLimitY = effectClipRectangle.Pt2.Y;
            }

            if (clipLowerLimitX < 0)
            {
                clipLowerLimitX = 0;
            }

            if (clipLowerLimitY < 0)
            {
                clipLowerLimitY = 0;
            }

            // With side wrap-around the x bound doubles, letting clips run past the grid edge. For
            // example, with 16 sequence rows a manual Pt2.X of 40 is clamped to 32 under
            // wrap-around and to 16 without it.
            int lim = horzMatrixLimit;
            if (GetWrapAroundType() == WrapAroundTypeEnum.SIDE)
            {
                lim = horzMatrixLimit * 2; 
            }
            if (clipUpperLimitX > lim)
            {
                clipUpperLimitX = lim;
            }
            // Only the upper y limit is capped here. A manual Pt1.Y above maxLen passes through
            // unchanged.
            if (clipUpperLimitY > maxLen)
            {
                clipUpperLimitY = maxLen;
            }
        }
    }

    public record ClipRectangleType(SKPointI Pt1, SKPointI Pt2, bool ManualClip)
    {
        /// <summary>
        /// Each access builds a new instance with both points at the origin and ManualClip false.
        /// GetClipLimits therefore ignores the points and uses the layout defaults.
        /// </summary>
        public static ClipRectangleType NoClip
        {
            get { return new ClipRectangleType(new SKPointI(), new SKPointI(), false); }
        }
    }

    /// <summary>
    /// The endpoints and color are fixed at construction. HeadLen starts at zero and is the only
    /// member that can change afterwards.
    /// </summary>
    public class StateType
    {
        public StateType(int x1, int y1, int x2, int y2, RGBWColorType color)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
            Color = color;
            HeadLen = 0;
        }

        /// <summary>
        /// A new MorphPoint is built from X1 and Y1 on every read, and Point2 does the same from X2
        /// and Y2.
        /// </summary>
        public MorphPoint Point1
        {
            get { return new MorphPoint(X1, Y1); }
        }

        public MorphPoint Point2
        {
            get { return new MorphPoint(X2, Y2); }
        }

        public int X1 { get; }
        public int Y1 { get; }
        public int X2 { get; }
        public int Y2 { get; }
        public RGBWColorType Color { get; }
        public int HeadLen { get; set; }
    }
}
