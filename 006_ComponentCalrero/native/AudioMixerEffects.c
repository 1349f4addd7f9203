/*
 * AudioMixerEffects: the native effects behind NativeAudioMixerEffects.cs (006 Component_Calrero).
 *
 * Two stateful effects on interleaved float buffers, each kept per slot (the C# side chooses the
 * slots): a three-band equaliser with master gain (low shelf, peak, high shelf; biquads) and a
 * reverb (parallel damped combs into series all-passes, per channel). `length` is the interleaved
 * sample count, `channels` the samples per frame. Process on a slot never initialised copies the
 * input through; Reset clears a slot's filter state and keeps its parameters.
 *
 * Built by Assembly-CSharp.csproj with the machine's C compiler: libAudioMixerEffects.so.
 */
#include <math.h>
#include <stdlib.h>
#include <string.h>

#if defined(_WIN32)
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#endif

#define MAX_CHANNELS 8
#define PI 3.14159265358979323846

/* ------------------------------------------------------------------------------------------- */
/* slots                                                                                        */

typedef struct Equalizer Equalizer;
typedef struct Reverb Reverb;

static Equalizer **equalizers;
static int equalizerCount;
static Reverb **reverbs;
static int reverbCount;

/* grow a slot table so that index `slot` exists */
static int ensure_slot(void ***table, int *count, int slot, size_t size)
{
    if (slot < 0)
        return 0;

    if (slot >= *count)
    {
        int newCount = slot + 1;
        void **grown = (void **)realloc(*table, sizeof(void *) * newCount);
        if (grown == NULL)
            return 0;
        memset(grown + *count, 0, sizeof(void *) * (newCount - *count));
        *table = grown;
        *count = newCount;
    }

    if ((*table)[slot] == NULL)
        (*table)[slot] = calloc(1, size);

    return (*table)[slot] != NULL;
}

static void copy_through(const float *input, float *output, int length)
{
    if (input != output)
        memmove(output, input, sizeof(float) * (size_t)length);
}

/* ------------------------------------------------------------------------------------------- */
/* equaliser                                                                                     */

typedef struct
{
    double b0, b1, b2, a1, a2;
} Biquad;

typedef struct
{
    double x1, x2, y1, y2;
} BiquadState;

struct Equalizer
{
    Biquad bands[3];
    BiquadState state[MAX_CHANNELS][3];
    double masterGain;
};

enum { LOW_SHELF, PEAK, HIGH_SHELF };

/* one band after the common biquad formulas: gain in dB, q > 0 */
static Biquad design(int type, double sampleRate, double frequency, double gainDb, double q)
{
    Biquad f;
    double nyquist = sampleRate * 0.5;
    double a, w0, cosw, alpha, sqrtA, a0;

    if (frequency > nyquist * 0.98)
        frequency = nyquist * 0.98;
    if (frequency < 1.0)
        frequency = 1.0;
    if (q < 0.01)
        q = 0.01;

    a = pow(10.0, gainDb / 40.0);
    w0 = 2.0 * PI * frequency / sampleRate;
    cosw = cos(w0);
    alpha = sin(w0) / (2.0 * q);
    sqrtA = sqrt(a);

    switch (type)
    {
    case LOW_SHELF:
        a0 = (a + 1) + (a - 1) * cosw + 2 * sqrtA * alpha;
        f.b0 = a * ((a + 1) - (a - 1) * cosw + 2 * sqrtA * alpha);
        f.b1 = 2 * a * ((a - 1) - (a + 1) * cosw);
        f.b2 = a * ((a + 1) - (a - 1) * cosw - 2 * sqrtA * alpha);
        f.a1 = -2 * ((a - 1) + (a + 1) * cosw);
        f.a2 = (a + 1) + (a - 1) * cosw - 2 * sqrtA * alpha;
        break;
    case HIGH_SHELF:
        a0 = (a + 1) - (a - 1) * cosw + 2 * sqrtA * alpha;
        f.b0 = a * ((a + 1) + (a - 1) * cosw + 2 * sqrtA * alpha);
        f.b1 = -2 * a * ((a - 1) + (a + 1) * cosw);
        f.b2 = a * ((a + 1) + (a - 1) * cosw - 2 * sqrtA * alpha);
        f.a1 = 2 * ((a - 1) - (a + 1) * cosw);
        f.a2 = (a + 1) - (a - 1) * cosw - 2 * sqrtA * alpha;
        break;
    default:
        a0 = 1 + alpha / a;
        f.b0 = 1 + alpha * a;
        f.b1 = -2 * cosw;
        f.b2 = 1 - alpha * a;
        f.a1 = -2 * cosw;
        f.a2 = 1 - alpha / a;
        break;
    }

    f.b0 /= a0;
    f.b1 /= a0;
    f.b2 /= a0;
    f.a1 /= a0;
    f.a2 /= a0;
    return f;
}

EXPORT void EqualizerInitialize(int slot, float masterGain, float sampleRate, float lowCutoff, float lowGain, float lowQ,
                                float midCutoff, float midGain, float midQ, float highCutoff, float highGain, float highQ)
{
    Equalizer *eq;

    if (sampleRate <= 0 || !ensure_slot((void ***)&equalizers, &equalizerCount, slot, sizeof(Equalizer)))
        return;

    eq = equalizers[slot];
    eq->bands[0] = design(LOW_SHELF, sampleRate, lowCutoff, lowGain, lowQ);
    eq->bands[1] = design(PEAK, sampleRate, midCutoff, midGain, midQ);
    eq->bands[2] = design(HIGH_SHELF, sampleRate, highCutoff, highGain, highQ);
    eq->masterGain = pow(10.0, masterGain / 20.0);
}

EXPORT void EqualizerProcess(int slot, const float *input, float *output, int length, int channels)
{
    Equalizer *eq = slot >= 0 && slot < equalizerCount ? equalizers[slot] : NULL;
    int i;

    if (eq == NULL || channels < 1 || channels > MAX_CHANNELS)
    {
        copy_through(input, output, length);
        return;
    }

    for (i = 0; i < length; i++)
    {
        int c = i % channels, b;
        double x = input[i];

        for (b = 0; b < 3; b++)
        {
            const Biquad *f = &eq->bands[b];
            BiquadState *s = &eq->state[c][b];
            double y = f->b0 * x + f->b1 * s->x1 + f->b2 * s->x2 - f->a1 * s->y1 - f->a2 * s->y2;
            s->x2 = s->x1;
            s->x1 = x;
            s->y2 = s->y1;
            s->y1 = y;
            x = y;
        }

        output[i] = (float)(x * eq->masterGain);
    }
}

EXPORT void EqualizerReset(int slot)
{
    if (slot >= 0 && slot < equalizerCount && equalizers[slot] != NULL)
        memset(equalizers[slot]->state, 0, sizeof(equalizers[slot]->state));
}

/* ------------------------------------------------------------------------------------------- */
/* reverb                                                                                        */

#define COMBS 8
#define ALLPASSES 4

/* delay lengths in samples at 44100 Hz */
static const int combLengths[COMBS] = { 1116, 1188, 1277, 1356, 1422, 1491, 1557, 1617 };
static const int allpassLengths[ALLPASSES] = { 556, 441, 341, 225 };
/* extra samples on the second channel at full stereo spread */
#define STEREO_SPREAD 23

typedef struct
{
    float *buffer;
    int length;
    int index;
    float feedback;
    float store; /* damping low-pass state */
} Comb;

typedef struct
{
    float *buffer;
    int length;
    int index;
} Allpass;

typedef struct
{
    Comb combs[COMBS];
    Allpass allpasses[ALLPASSES];
    float inputFilter; /* input low-pass state */
} ReverbChannel;

struct Reverb
{
    ReverbChannel channels[2];
    float inputCoefficient;   /* one-pole low-pass at cuthi on what enters the reverb */
    float damping;            /* one-pole low-pass at cutlo in the feedback, mixed in by decay */
    float diffusion;          /* all-pass feedback */
    float wet, dry, width, gain;
    int initialized;
};

static float one_pole(double cutoff, double sampleRate)
{
    if (cutoff > sampleRate * 0.49)
        cutoff = sampleRate * 0.49;
    if (cutoff < 1)
        cutoff = 1;
    return (float)(1.0 - exp(-2.0 * PI * cutoff / sampleRate));
}

static void free_reverb_buffers(Reverb *r)
{
    int c, i;
    for (c = 0; c < 2; c++)
    {
        for (i = 0; i < COMBS; i++)
        {
            free(r->channels[c].combs[i].buffer);
            r->channels[c].combs[i].buffer = NULL;
        }
        for (i = 0; i < ALLPASSES; i++)
        {
            free(r->channels[c].allpasses[i].buffer);
            r->channels[c].allpasses[i].buffer = NULL;
        }
    }
    r->initialized = 0;
}

/*
 * cuthi: low-pass (Hz) on the reverb's input; cutlo: low-pass (Hz) in the feedback of the combs;
 * decay: how much of that low-pass is used, in percent (highs fade sooner); diffusion: percent of
 * the all-passes' feedback; gain: dB on the reverb; resonance: 0-1, pushes the combs' feedback
 * towards ringing; stereo: percent of channel spread; time: seconds for the tail to fall by
 * 60 dB; wet: percent of reverb in the output (the rest is the dry input).
 */
EXPORT void ReverbInitialize(int slot, int sr, float cuthi, float cutlo, float decay, float diffusion, float gain,
                             float resonance, float stereo, float time, float wet)
{
    Reverb *r;
    int c, i;
    double scale;

    if (sr <= 0 || !ensure_slot((void ***)&reverbs, &reverbCount, slot, sizeof(Reverb)))
        return;

    r = reverbs[slot];
    free_reverb_buffers(r);

    if (time < 0.1f)
        time = 0.1f;
    if (resonance < 0)
        resonance = 0;
    if (resonance > 1)
        resonance = 1;

    scale = sr / 44100.0;
    r->inputCoefficient = one_pole(cuthi, sr);
    r->damping = one_pole(cutlo, sr) * (decay / 100.0f) + (1.0f - decay / 100.0f);
    if (r->damping > 1)
        r->damping = 1;
    if (r->damping < 0.01f)
        r->damping = 0.01f;
    r->diffusion = 0.7f * (diffusion / 100.0f);
    r->wet = wet / 100.0f;
    r->dry = 1.0f - r->wet;
    r->width = stereo / 100.0f;
    r->gain = (float)pow(10.0, gain / 20.0);

    for (c = 0; c < 2; c++)
    {
        int spread = c == 0 ? 0 : (int)(STEREO_SPREAD * r->width);
        for (i = 0; i < COMBS; i++)
        {
            Comb *comb = &r->channels[c].combs[i];
            double g;
            comb->length = (int)((combLengths[i] + spread) * scale);
            if (comb->length < 1)
                comb->length = 1;
            comb->buffer = (float *)calloc((size_t)comb->length, sizeof(float));
            comb->index = 0;
            comb->store = 0;
            /* a tail falling by 60 dB in `time` seconds */
            g = pow(10.0, -3.0 * comb->length / (time * sr));
            g += (0.98 - g) * resonance;
            comb->feedback = (float)g;
        }
        for (i = 0; i < ALLPASSES; i++)
        {
            Allpass *allpass = &r->channels[c].allpasses[i];
            allpass->length = (int)((allpassLengths[i] + spread) * scale);
            if (allpass->length < 1)
                allpass->length = 1;
            allpass->buffer = (float *)calloc((size_t)allpass->length, sizeof(float));
            allpass->index = 0;
        }
        r->channels[c].inputFilter = 0;
    }

    for (c = 0; c < 2; c++)
    {
        for (i = 0; i < COMBS; i++)
            if (r->channels[c].combs[i].buffer == NULL)
                return;
        for (i = 0; i < ALLPASSES; i++)
            if (r->channels[c].allpasses[i].buffer == NULL)
                return;
    }

    r->initialized = 1;
}

static float reverb_channel(Reverb *r, ReverbChannel *ch, float x)
{
    float sum = 0;
    int i;

    ch->inputFilter += r->inputCoefficient * (x - ch->inputFilter);
    x = ch->inputFilter * 0.05f; /* the eight combs add up: this keeps the tail some 15-20 dB under its input */

    for (i = 0; i < COMBS; i++)
    {
        Comb *comb = &ch->combs[i];
        float out = comb->buffer[comb->index];
        comb->store += r->damping * (out - comb->store);
        comb->buffer[comb->index] = x + comb->store * comb->feedback;
        if (++comb->index >= comb->length)
            comb->index = 0;
        sum += out;
    }

    for (i = 0; i < ALLPASSES; i++)
    {
        Allpass *allpass = &ch->allpasses[i];
        float delayed = allpass->buffer[allpass->index];
        float in = sum + delayed * r->diffusion;
        allpass->buffer[allpass->index] = in;
        sum = delayed - in * r->diffusion;
        if (++allpass->index >= allpass->length)
            allpass->index = 0;
    }

    return sum;
}

EXPORT void ReverbProcess(int slot, const float *input, float *output, int length, int channels)
{
    Reverb *r = slot >= 0 && slot < reverbCount ? reverbs[slot] : NULL;
    int i;

    if (r == NULL || !r->initialized || channels < 1)
    {
        copy_through(input, output, length);
        return;
    }

    for (i = 0; i + channels <= length; i += channels)
    {
        float left = input[i];
        float right = channels > 1 ? input[i + 1] : left;
        float mono = (left + right) * 0.5f;
        float wetLeft = reverb_channel(r, &r->channels[0], mono) * r->gain;
        float wetRight = reverb_channel(r, &r->channels[1], mono) * r->gain;
        /* full width keeps the two tails apart, none gives both the same */
        float mid = (wetLeft + wetRight) * 0.5f;
        int c;

        wetLeft = mid + (wetLeft - mid) * r->width;
        wetRight = mid + (wetRight - mid) * r->width;

        output[i] = left * r->dry + wetLeft * r->wet;
        if (channels > 1)
            output[i + 1] = right * r->dry + wetRight * r->wet;
        for (c = 2; c < channels; c++)
            output[i + c] = input[i + c];
    }
}

EXPORT void ReverbReset(int slot)
{
    Reverb *r = slot >= 0 && slot < reverbCount ? reverbs[slot] : NULL;
    int c, i;

    if (r == NULL || !r->initialized)
        return;

    for (c = 0; c < 2; c++)
    {
        for (i = 0; i < COMBS; i++)
        {
            memset(r->channels[c].combs[i].buffer, 0, sizeof(float) * (size_t)r->channels[c].combs[i].length);
            r->channels[c].combs[i].store = 0;
        }
        for (i = 0; i < ALLPASSES; i++)
            memset(r->channels[c].allpasses[i].buffer, 0, sizeof(float) * (size_t)r->channels[c].allpasses[i].length);
        r->channels[c].inputFilter = 0;
    }
}

/* ------------------------------------------------------------------------------------------- */

EXPORT void Release(void)
{
    int i;

    for (i = 0; i < equalizerCount; i++)
        free(equalizers[i]);
    free(equalizers);
    equalizers = NULL;
    equalizerCount = 0;

    for (i = 0; i < reverbCount; i++)
    {
        if (reverbs[i] != NULL)
        {
            free_reverb_buffers(reverbs[i]);
            free(reverbs[i]);
        }
    }
    free(reverbs);
    reverbs = NULL;
    reverbCount = 0;
}
