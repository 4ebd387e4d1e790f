/*
 * Renders an intensity file as an uncompressed AVI with one frame per time point, covering the
 * buffer area of a prop or group or a subregion of it. Convert first walks the nodes through
 * ProcessPositioning, which fills _list with pairs of intensity-channel index and byte offset in
 * the frame. It then reads each frame of channel data and copies bytes through those pairs into a
 * fresh 32-bit buffer. Channel lookup works only because both methods build channel keys with the
 * same formatter.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Reflection;
using ZenriVel.DotNetShared;
using ZenriVel.Preview;
using ZenriVel.Video.AVI;
using Microsoft.Extensions.Logging;

namespace ZenriVel.Sequence
{
	[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	public class IntensityFileToAvi
	{
		readonly ILogger _logger;
		readonly PropOrGroupBase _propOrGroup;
		readonly SizedSubregion _subRegion;
		readonly string _intensityFile;
		readonly string _aviFile;

		/// <summary>
		/// Filled by ProcessPositioning before any frame is written; each entry copies one channel
		/// byte to one frame byte.
		/// </summary>
		readonly List<Positioning> _list = [];

		readonly int _imageWidth;
		readonly int _imageHeight;
		readonly int _rowBytes;

		/// <summary>
		/// Takes an Intensity file and generates AVI you can overlay in your sequencer when working with older "HueIntelligent" effects.
		/// </summary>
		/// <param name="propOrGroup">Prop/Group to pull target elements from.</param>
		/// <param name="subregion">Subregion to render for AVI, use NULL to use whole prop/group.</param>
		/// <param name="intensityFile">Intensity file to source</param>
		/// <param name="aviFile">File path to output AVI file.</param>
		public IntensityFileToAvi(PropOrGroupBase propOrGroup, SizedSubregion? subregion, string intensityFile, string aviFile)
		{
			if (string.IsNullOrEmpty(intensityFile)) { throw new ArgumentNullException(nameof(intensityFile)); }
			_logger = Global.LogFactory.CreateLogger<IntensityFileToAvi>();
			_propOrGroup = propOrGroup ?? throw new ArgumentNullException(nameof(propOrGroup));
			// A null subregion covers the whole buffer of the prop or group, using the default
			// subregion definition.
			_subRegion = subregion ?? new SizedSubregion(propOrGroup.BufferWi, propOrGroup.BufferHt, SubregionDef.Default);
			_intensityFile = intensityFile;
			_aviFile = aviFile;

			_imageWidth = _subRegion.Width;
			_imageHeight = _subRegion.Height;
			// Size of one whole frame at four bytes per pixel: a 10 by 5 image gives 200.
			_rowBytes = _imageWidth * _imageHeight * 4;
		}


		public string Convert()
		{
			var result = string.Empty;
			try
			{
				using (var intentFile = new IntensityFile(_intensityFile))
				{
					// Keys join the first, second and fourth values, adding the third only when
					// the first is 1; ProcessPositioning uses the same formatter so IndexOf can
					// match these keys.
					var channels = intentFile.GetChannelList((a, b, _, e) => a != 1 ? $"{a}{b.ToString()}{e.ToString()}" : $"{a}{b.ToString()}{_}{e.ToString()}");

					// Any type other than the two below adds no mappings, so every frame comes out
					// blank.
					switch (_propOrGroup)
					{
						case PropGroup group:
							foreach (var node in group.NodeList)
								ProcessPositioning(node.Prop, node, channels);
							break;
						case PropClass prop:
							{ 
								foreach (var node in prop.NodeList)
									ProcessPositioning(prop, node, channels);
								break;
							}
					}

					using (var manager = new AviManager(_aviFile, OpenFileMode.Create))
					{
						// The rate is 100 divided by Resolution: a Resolution of 5 gives 20 frames
						// per second.
						var frameRate = 100D / intentFile.Resolution;
						using (var aviStream = manager.AddVideoStream(false, frameRate, _rowBytes, _imageWidth, _imageHeight, PixelFormat.Format32bppArgb))
						{					
							aviStream.SetFormatUncompressed();

							for (var x = 0; x < intentFile.TimePoints; x++) // For each frame
							{
								// A fresh zeroed buffer per frame keeps unmapped bytes, including
								// every fourth (alpha) byte, at zero.
								var resultbuffer = new byte[_rowBytes];

								var data = intentFile.GetNextFrame();

								// A null frame still adds a blank frame, so the AVI keeps one
								// frame per time point.
								if (data != null)
								{
									foreach (var element in _list)
									{
										// A mapped channel beyond the length of this frame's data
										// is skipped rather than read.
										if (element.Channel < data.Length)
										{
											resultbuffer[element.Offset] = data[element.Channel];
										}
									}
								}

								aviStream.AddFrame(resultbuffer);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The message is returned instead of the exception propagating; an empty result
				// means success.
				result = ex.Message;
				_logger.LogError(ex, "Failed to create AVI: {File}", _intensityFile);
			}
			return result;

		}

		void ProcessPositioning(PropClass incomingProp, IPropOrGroupNode incomingPropNode, List<string> channels)
		{
			// Nodes outside the enabled part of the subregion get no mapping.
			if (!_subRegion.IsEnabled(incomingPropNode.BufferX, incomingPropNode.BufferY))
				return;

			var x = incomingPropNode.BufferX- _subRegion.OffsetX;
			var y = incomingPropNode.BufferY - _subRegion.OffsetY;

			if ((x < 0) || (y < 0)) return;

			// Four bytes per pixel, laid out row by row: width 10, x 3 and y 2 give (2*10+3)*4 =
			// 92.
			var baseOffset = (y * _imageWidth + x) * 4;
			var prop = incomingPropNode.PropNode;

			// A full-colour node maps one channel into blue, green and red alike, which gives a
			// grey pixel.
			if (incomingProp.StringType == PropStringType.FullColorString)
			{
				if (prop.ChannelCount > 0)
				{
					var chan = channels.IndexOf(prop.Channels[0].ChannelString((a, b, _, e) => a != 1 ? $"{a}{b.ToString()}{e.ToString()}" : $"{a}{b.ToString()}{_}{e.ToString()}"));
					// Requiring baseOffset below _rowBytes - 2 keeps baseOffset + 2 inside the
					// frame: with 200 bytes, 196 passes and writes up to byte 198.
					if ((chan >= 0) && (baseOffset < (_rowBytes - 2))) //-2 due to padding.
					{
						_list.Add(new Positioning(chan, baseOffset));
						_list.Add(new Positioning(chan, baseOffset + 1));
						_list.Add(new Positioning(chan, baseOffset + 2));
					}
				}
			}
			else
			{
				// Otherwise three channels, picked by OffsetB, OffsetG and OffsetR, go to
				// consecutive bytes in the blue, green, red memory order of Format32bppArgb. Each
				// byte is checked on its own, and a channel missing from the file is skipped.
				var chan = channels.IndexOf(prop.Channels[incomingProp.OffsetB].ChannelString((a, b, _, e) => a != 1 ? $"{a}{b.ToString()}{e.ToString()}" : $"{a}{b.ToString()}{_}{e.ToString()}"));
				if ((chan >= 0) && (baseOffset < _rowBytes))
				{
					_list.Add(new Positioning(chan, baseOffset));
				}
				baseOffset++;
				chan = channels.IndexOf(prop.Channels[incomingProp.OffsetG].ChannelString((a, b, _, e) => a != 1 ? $"{a}{b.ToString()}{e.ToString()}" : $"{a}{b.ToString()}{_}{e.ToString()}"));
				if ((chan >= 0) && (baseOffset < _rowBytes))
				{
					_list.Add(new Positioning(chan, baseOffset));
				}
				baseOffset++;
				chan = channels.IndexOf(prop.Channels[incomingProp.OffsetR].ChannelString((a, b, _, e) => a != 1 ? $"{a}{b.ToString()}{e.ToString()}" : $"{a}{b.ToString()}{_}{e.ToString()}"));
				if ((chan >= 0) && (baseOffset < _rowBytes))
				{
					_list.Add(new Positioning(chan, baseOffset));
				}
			}
		}

		class Positioning(int chan, int offset)
		{
			public int Channel { get; } = chan;
			public int Offset { get; } = offset;
		}
	}
}
