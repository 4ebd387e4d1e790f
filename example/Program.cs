// What a caller of the library does: a prop, a mixer on it, a grid effect from saved effect
// strings, then ticks, reading the mixed colours back.
using SkiaSharp;
using ZenriVel.DotNetShared;
using ZenriVel.Preview;
using ZenriVel.Sequence;
using ZenriVel.Sequence.MotionEffects;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <folder for the PNGs>");
    return 1;
}

var folder = Directory.CreateDirectory(args[0]).FullName;
const int width = 32, height = 16, ticks = 48;

// A 32 x 16 matrix of RGB nodes, three channels each.
var prop = new PropClass { Name = "Matrix", BufferWi = width, BufferHt = height, StringType = PropStringType.FullColorString };
for (var y = 0; y < height; y++)
{
    for (var x = 0; x < width; x++)
    {
        var node = new PropNodeClass();
        node.BufferPoints.Add(new System.Drawing.Point(x, y));
        node.Channels = Enumerable.Range(1, 3).Select(c => new ChannelStruct { DeviceType = RALLEREXDeviceType.RALLEREX, NetworkNumber = 1, UnitNumber = 1, Circuit = (y * width + x) * 3 + c }).ToArray();
        prop.NodeList.Add(node);
    }
}

var mixer = new EffectsAndBufferMix();
mixer.SetPropOrGroup(prop, new SubregionDef());

// Effects as a sequence saves them: effect, palette, parameters.
EffectParms Saved(string text)
{
    var generator = new EffectsAndBuffer();
    generator.String2Parms(text, 0, ticks);
    return generator.GetEffectParms();
}

var fire = Saved("Fire:FFFF0000,1:60,0,FFFT,original,4,100");
var spiral = Saved("ArchimedesSpiral:FF0000FF,1;FF00FFFF,1;FFFFFFFF,1:0,0,30,1,10,100,False,False");

// The mix percent rises from 0 to 100, so the spiral dissolves in over the fire, left to right.
mixer.SetGridEffect(new EffectMixParms(MixType.Dissolve_Left_Right, "R0R100", "0", MixBrightnessMode.manual, 20, fire, spiral), 0, ticks);

for (var tick = 0; tick < ticks; tick++)
{
    mixer.DoTick(tick, null);
    using var frame = new SKBitmap(width, height);
    var lit = 0;
    for (var y = 0; y < height; y++)
    {
        for (var x = 0; x < width; x++)
        {
            // Premultiplied colours over black; row 0 of the buffer is the bottom of the picture.
            var color = mixer.GetMixedColor(MixChannel.mixed, x, y);
            lit += color.A > 0 ? 1 : 0;
            frame.SetPixel(x, height - 1 - y, new SKColor(color.R, color.G, color.B));
        }
    }

    Console.WriteLine($"tick {tick,2}: {lit,3} lit pixels");
    if (tick % 12 == 11)
    {
        using var scaled = frame.Resize(new SKImageInfo(width * 10, height * 10), SKFilterQuality.None);
        var path = Path.Combine(folder, $"frame{tick:00}.png");
        File.WriteAllBytes(path, scaled.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        Console.WriteLine($"         wrote {path}");
    }
}

Console.WriteLine($"{mixer.UserDescription()} on {mixer.PropName}");
return 0;
