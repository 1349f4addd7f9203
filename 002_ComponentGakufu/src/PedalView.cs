/*
 * Makes pedal marks. CreateSprite picks the pedal-on sprite for Start and the pedal-off sprite for
 * every other type, at 0.65 scale at the origin. IsPedal accepts a direction only when its first
 * direction type is a Start or Stop pedal.
 */
using Component_Vector;
using UnityEngine;
using MusicXml = Component_MusicXml;

namespace Component_Gakufu
{
    public class PedalView : VectorGroup
    {
        private const float Scale = 0.65F;

        public static VectorSprite CreateSprite(MusicFont musicFont, MusicXml.Pedal pedal)
        {
            Sprite sprite = pedal.Type == MusicXml.StartStopChangeContinue.Start ? musicFont.Pedals.PedalOnSprite : musicFont.Pedals.PedalOffSprite;
            VectorSprite vs = new VectorSprite(sprite, Vector2.zero, Scale);
            return vs;
        }

        public static bool IsPedal(MusicXml.Direction directionsInformationDirection)
        {
            MusicXml.Pedal pedal = directionsInformationDirection.DirectionTypes[0] as MusicXml.Pedal;
            return (pedal != null) && ((pedal.Type == MusicXml.StartStopChangeContinue.Start) || (pedal.Type == MusicXml.StartStopChangeContinue.Stop));
        }
    }
}
