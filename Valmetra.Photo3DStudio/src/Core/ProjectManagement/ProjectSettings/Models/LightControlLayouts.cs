/*
 * Builds the lamp list for a turntable model and carries over brightness from an old list, matched
 * by channel. For SX60 it creates lamps for channels 0, 1 and 2, named from SX60Lamps, then
 * appends one lamp for all channels. Any other model throws. A channel with no matching old lamp
 * gets brightness 0.5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OneOf;
using OneOf.Types;
using Valmetra.Photo3DStudio.TurntableControl;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models
{
    public static class LightControlLayouts
    {
        public static IReadOnlyList<Lamp> GenerateLayout(TurntableModel turntableModel, IReadOnlyList<Lamp> oldLamps)
        {
            var lamps = new List<Lamp>(4);

            switch (turntableModel)
            {
            case TurntableModel.SX60:
            {
                for (var i = 0; i < 3; i++)
                {
                    // SingleOrDefault throws if oldLamps holds two lamps with the same channel
                    // index.
                    var brightness = oldLamps
                        .SingleOrDefault(l => l.ChannelIndex == i)?.Brightness ?? 0.5;

                    lamps.Add(new Lamp(i, ((SX60Lamps) i).ToString(), brightness));
                }

                break;
            }
            default:
                // Only SX60 has a layout. Any other model throws.
                throw new ArgumentOutOfRangeException(nameof(turntableModel), turntableModel, null);
            }

            var cumulativeBrightness = oldLamps
                .SingleOrDefault(l => l.Channel.IsT1)?.Brightness ?? 0.5;

            lamps.Add(new Lamp(new All(), SX60Lamps.All.ToString(), cumulativeBrightness));

            return lamps;
        }
    }
}
