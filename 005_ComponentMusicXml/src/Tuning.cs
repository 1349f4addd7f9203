using System.Xml.Linq;

namespace Component_MusicXml
{
    //<xs:group name="tuning">
    [ModelType("group")]
    public class Tuning
    {
        public float? TuningAlter;
        public int TuningOctave;
        public Step TuningStep;

        public Tuning(XElement root)
        {
            TuningStep = XmlHelper.ElmEnum<Step>(root, "tuning-step");
            TuningAlter = XmlHelper.ElmFltOpt(root, "tuning-alter");
            TuningOctave = XmlHelper.ElmInt(root, "tuning-octave");
        }

        /// <summary>
        /// The MIDI note number of the open string, C4 = 60; a fractional alter is rounded.
        /// </summary>
        public int ToNoteNumber()
        {
            return Pitch.ToNoteNumber(TuningStep, (int)System.Math.Round(TuningAlter ?? 0), TuningOctave);
        }
    }
}
