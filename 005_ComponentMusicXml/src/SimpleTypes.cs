namespace Component_MusicXml
{
    // Schema simple types. Each XML value has one member; where callers spell a value in another
    // way too, that spelling is an alias of the same member (Yes = yes). TextEnum<T> maps XML text
    // to members by one rule for all of them.

    //<xs:simpleType name="yes-no">
    [ModelType("simpleType")]
    public enum YesNo
    {
        yes,
        no,
        Yes = yes,
        No = no
    }

    //<xs:simpleType name="above-below">
    [ModelType("simpleType")]
    public enum AboveBelow
    {
        above,
        below,
        Above = above
    }

    //<xs:simpleType name="over-under">
    [ModelType("simpleType")]
    public enum OverUnder
    {
        over,
        under,
        Over = over
    }

    //<xs:simpleType name="up-down">
    [ModelType("simpleType")]
    public enum UpDown
    {
        up,
        down,
        Up = up,
        Down = down
    }

    //<xs:simpleType name="start-stop">
    [ModelType("simpleType")]
    public enum StartStop
    {
        start,
        stop,
        Start = start,
        Stop = stop
    }

    //<xs:simpleType name="start-stop-continue">
    [ModelType("simpleType")]
    public enum StartStopContinue
    {
        start,
        stop,
        @continue,
        Start = start,
        Stop = stop,
        Continue = @continue
    }

    //<xs:simpleType name="start-stop-discontinue">
    [ModelType("simpleType")]
    public enum StartStopDiscontinue
    {
        start,
        stop,
        discontinue
    }

    //<xs:simpleType name="start-stop-single">
    [ModelType("simpleType")]
    public enum StartStopSingle
    {
        start,
        stop,
        single
    }

    //<xs:simpleType name="start-stop-change-continue"> (pedal type; the later schema's
    // sostenuto, discontinue and resume are read too)
    [ModelType("simpleType")]
    public enum StartStopChangeContinue
    {
        start,
        stop,
        change,
        @continue,
        sostenuto,
        discontinue,
        resume,
        Start = start,
        Stop = stop
    }

    //<xs:simpleType name="up-down-stop-continue">
    [ModelType("simpleType")]
    public enum UpDownStopContinue
    {
        up,
        down,
        stop,
        @continue,
        Up = up,
        Down = down,
        Stop = stop
    }

    //<xs:simpleType name="wedge-type">
    [ModelType("simpleType")]
    public enum WedgeType
    {
        crescendo,
        diminuendo,
        stop,
        @continue,
        Crescendo = crescendo,
        Diminuendo = diminuendo,
        Stop = stop
    }

    //<xs:simpleType name="on-off">
    [ModelType("simpleType")]
    public enum OnOff
    {
        on,
        off
    }

    //<xs:simpleType name="right-left-middle">
    [ModelType("simpleType")]
    public enum RightLeftMiddle
    {
        Right,
        Left,
        Middle
    }

    //<xs:simpleType name="backward-forward">
    [ModelType("simpleType")]
    public enum BackwardForward
    {
        Backward,
        Forward
    }

    //<xs:simpleType name="left-center-right">
    [ModelType("simpleType")]
    public enum LeftCenterRight
    {
        left,
        center,
        right
    }

    //<xs:simpleType name="valign">
    [ModelType("simpleType")]
    public enum VAlign
    {
        top,
        middle,
        bottom,
        baseline
    }

    //<xs:simpleType name="valign-image">
    [ModelType("simpleType")]
    public enum VAlignImage
    {
        top,
        middle,
        bottom
    }

    //<xs:simpleType name="text-direction">
    [ModelType("simpleType")]
    public enum TextDirection
    {
        ltr,
        rtl,
        lro,
        rlo
    }

    //<xs:simpleType name="font-style">
    [ModelType("simpleType")]
    public enum FontStyle
    {
        Normal,
        Italic
    }

    //<xs:simpleType name="enclosure-shape">
    [ModelType("simpleType")]
    public enum EnclosureShape
    {
        rectangle,
        square,
        oval,
        circle,
        bracket,
        invertedBracket,
        triangle,
        diamond,
        pentagon,
        hexagon,
        heptagon,
        octagon,
        nonagon,
        decagon,
        none
    }

    //<xs:simpleType name="line-type">
    [ModelType("simpleType")]
    public enum LineType
    {
        solid,
        dashed,
        dotted,
        wavy
    }

    //<xs:simpleType name="line-shape">
    [ModelType("simpleType")]
    public enum LineShape
    {
        straight,
        curved
    }

    //<xs:simpleType name="symbol-size">
    [ModelType("simpleType")]
    public enum SymbolSize
    {
        full,
        cue,
        graceCue,
        large
    }

    //<xs:simpleType name="step">
    // Declared in scale order from C, so (int)step is the diatonic index within an octave; the
    // names are exactly the letters, as they are shown.
    [ModelType("simpleType")]
    public enum Step
    {
        C,
        D,
        E,
        F,
        G,
        A,
        B
    }

    //<xs:simpleType name="mode">
    [ModelType("simpleType")]
    public enum Mode
    {
        major,
        minor,
        dorian,
        phrygian,
        lydian,
        mixolydian,
        aeolian,
        ionian,
        locrian,
        none
    }

    //<xs:simpleType name="clef-sign">
    [ModelType("simpleType")]
    public enum ClefSign
    {
        G,
        F,
        C,
        percussion,
        TAB,
        jianpu,
        none,
        GClef = G,
        FClef = F,
        Percussion = percussion,
        PercussionClef = percussion,
        DrumClef = percussion,
        Tab = TAB,
        TabClef = TAB,
        None = none
    }

    //<xs:simpleType name="time-symbol">
    [ModelType("simpleType")]
    public enum TimeSymbol
    {
        common,
        cut,
        singleNumber,
        note,
        dottedNote,
        normal,
        Normal = normal
    }

    //<xs:simpleType name="time-separator">
    [ModelType("simpleType")]
    public enum TimeSeparator
    {
        none,
        horizontal,
        diagonal,
        vertical,
        adjacent
    }

    //<xs:simpleType name="show-frets">
    [ModelType("simpleType")]
    public enum ShowFrets
    {
        numbers,
        letters
    }

    //<xs:simpleType name="staff-type">
    [ModelType("simpleType")]
    public enum StaffType
    {
        ossia,
        editorial,
        cue,
        alternate,
        regular
    }

    //<xs:simpleType name="group-symbol-value">
    [ModelType("simpleType")]
    public enum GroupSymbolValue
    {
        none,
        brace,
        line,
        bracket,
        square
    }

    //<xs:simpleType name="note-type-value">
    // Unspecified (first, so it is also what unreadable text gives) stands for a note without a
    // <type>. HundredTwenty_Eighth is what the score view gives measure rests and rests without a
    // type; it draws and places them as whole rests (hanging from the fourth line), so it is an
    // alias of whole.
    [ModelType("simpleType")]
    public enum NoteTypeValue
    {
        Unspecified,
        _1024th,
        _512th,
        _256th,
        _128th,
        _64th,
        _32nd,
        _16th,
        eighth,
        quarter,
        half,
        whole,
        breve,
        @long,
        maxima,
        X8th = eighth,
        X4th = quarter,
        Quarter = quarter,
        _2 = half,
        Half = half,
        Whole = whole,
        whole_ = whole,
        HundredTwenty_Eighth = whole,
        Breve = breve
    }

    //<xs:simpleType name="accidental-value">
    [ModelType("simpleType")]
    public enum AccidentalValue
    {
        sharp,
        natural,
        flat,
        doubleSharp,
        sharpSharp,
        flatFlat,
        naturalSharp,
        naturalFlat,
        quarterFlat,
        quarterSharp,
        threeQuartersFlat,
        threeQuartersSharp,
        sharpDown,
        sharpUp,
        naturalDown,
        naturalUp,
        flatDown,
        flatUp,
        doubleSharpDown,
        doubleSharpUp,
        flatFlatDown,
        flatFlatUp,
        arrowDown,
        arrowUp,
        tripleSharp,
        tripleFlat,
        slashQuarterSharp,
        slashSharp,
        slashFlat,
        doubleSlashFlat,
        sharp1,
        sharp2,
        sharp3,
        sharp5,
        flat1,
        flat2,
        flat3,
        flat4,
        sori,
        koron,
        other,
        doubleFlat
    }

    //<xs:simpleType name="bar-style">
    [ModelType("simpleType")]
    public enum BarStyle
    {
        regular,
        dotted,
        dashed,
        heavy,
        light_light,
        light_heavy,
        heavy_light,
        heavy_heavy,
        tick,
        @short,
        none,
        LightHeavy = light_heavy
    }

    //<xs:simpleType name="beam-value">
    [ModelType("simpleType")]
    public enum BeamValue
    {
        begin,
        @continue,
        end,
        forwardhook,
        backwardhook
    }

    //<xs:simpleType name="notehead-value">
    // DiamondDotted has no XML spelling of its own; the tab view tests for it.
    [ModelType("simpleType")]
    public enum NoteheadValue
    {
        normal,
        slash,
        triangle,
        diamond,
        square,
        cross,
        x,
        circleX,
        inverted_triangle,
        arrowDown,
        arrowUp,
        circled,
        slashed,
        backslashed,
        cluster,
        circleDot,
        leftTriangle,
        rectangle,
        none,
        @do,
        re,
        mi,
        fa,
        faUp,
        so,
        la,
        ti,
        other,
        DiamondDotted,
        Slash = slash
    }

    //<xs:simpleType name="stem-value">
    [ModelType("simpleType")]
    public enum StemValue
    {
        down,
        up,
        @double,
        none,
        Up = up,
        None = none
    }

    //<xs:simpleType name="fermata-shape">
    // Normal is first, so the empty text of <fermata/> reads as Normal.
    [ModelType("simpleType")]
    public enum FermataShape
    {
        Normal,
        Angled,
        Square,
        DoubleAngled,
        DoubleSquare,
        DoubleDot,
        HalfCurve,
        Curlew
    }

    //<xs:simpleType name="syllabic">
    // None has no XML spelling: it is what a lyric without <syllabic> gives.
    [ModelType("simpleType")]
    public enum Syllabic
    {
        None,
        Single,
        Begin,
        End,
        Middle
    }

    //<xs:simpleType name="kind-value">
    [ModelType("simpleType")]
    public enum KindValue
    {
        major,
        minor,
        augmented,
        diminished,
        dominant,
        majorSeventh,
        minorSeventh,
        diminishedSeventh,
        augmentedSeventh,
        halfDiminished,
        majorMinor,
        majorSixth,
        minorSixth,
        dominantNinth,
        majorNinth,
        minorNinth,
        dominant11th,
        major11th,
        minor11th,
        dominant13th,
        major13th,
        minor13th,
        suspendedSecond,
        suspendedFourth,
        Neapolitan,
        Italian,
        French,
        German,
        pedal,
        power,
        Tristan,
        other,
        none
    }

    //<xs:simpleType name="degree-type-value">
    [ModelType("simpleType")]
    public enum DegreeTypeValue
    {
        add,
        alter,
        subtract
    }
}
