// polySeq.ck: the half of the polygon sequencer that plays. Eight polygons, each a loop of up
// to eight steps spread evenly over a bar of four beats; the C# sequencer edits them through the
// globals and events below, and reads back _position and _currentV0.._currentV7.

// set by the sequencer before each event
global int _whichPoly;
global int _whichV;
global int _N;
global int _polyType;
global int _editPitch;
global int _playbackActive;
global float _editRate;
global float _editGain;
global float _bpm;
global string _newPath;

global Event changeN;
global Event changeType;
global Event changeSample;
global Event editVertex;
global Event togglePlayback;

// read by the sequencer: the place in the current bar in beats (0 up to 4), and for each
// polygon the step it sounded last
global float _position;
global int _currentV0;
global int _currentV1;
global int _currentV2;
global int _currentV3;
global int _currentV4;
global int _currentV5;
global int _currentV6;
global int _currentV7;

8 => int NUM_POLY;
8 => int MAX_N;
[57, 61, 64, 65, 67, 69, 71, 73] @=> int Amaj[];
1::ms => dur TICK;

// model, one row of MAX_N steps per polygon
int polyN[NUM_POLY];
int polyType[NUM_POLY];
int pitch[NUM_POLY * MAX_N];
float rate[NUM_POLY * MAX_N];
float gain[NUM_POLY * MAX_N];
// the place in the bar in beats, and each polygon's next step to sound in it
0.0 => float beat;
int nextStep[NUM_POLY];

// sound: a sample player and a short tone per polygon
SndBuf drum[NUM_POLY];
SinOsc tone[NUM_POLY];
ADSR env[NUM_POLY];
for( 0 => int i; i < NUM_POLY; i++ )
{
    drum[i] => dac;
    tone[i] => env[i] => dac;
    env[i].set( 5::ms, 150::ms, 0.0, 10::ms );
    2 => polyType[i];
    me.dir() + "data/ping.wav" => drum[i].read;
    drum[i].samples() => drum[i].pos;
    for( 0 => int j; j < MAX_N; j++ )
        resetStep( i, j );
}

80.0 => _bpm;
1 => _playbackActive;
1 => int playing;

fun void resetStep( int p, int j )
{
    Amaj[j] => pitch[p * MAX_N + j];
    1.0 => rate[p * MAX_N + j];
    0.1 => gain[p * MAX_N + j];
}

fun void setCurrent( int p, int j )
{
    if( p == 0 ) j => _currentV0;
    else if( p == 1 ) j => _currentV1;
    else if( p == 2 ) j => _currentV2;
    else if( p == 3 ) j => _currentV3;
    else if( p == 4 ) j => _currentV4;
    else if( p == 5 ) j => _currentV5;
    else if( p == 6 ) j => _currentV6;
    else if( p == 7 ) j => _currentV7;
}

fun void playStep( int p, int j )
{
    p * MAX_N + j => int s;
    if( polyType[p] == 1 )
    {
        Std.mtof( pitch[s] ) => tone[p].freq;
        gain[s] => tone[p].gain;
        env[p].keyOn();
    }
    else
    {
        rate[s] => drum[p].rate;
        gain[s] => drum[p].gain;
        0 => drum[p].pos;
    }
    setCurrent( p, j );
}

fun void onChangeN()
{
    while( true )
    {
        changeN => now;
        _N => polyN[_whichPoly];
        // go on from the first step still to come in this bar
        Math.ceil( beat * _N / 4.0 ) $ int => nextStep[_whichPoly];
        // dropped steps come back with the defaults, as the sequencer gives them
        for( _N => int j; j < MAX_N; j++ )
            resetStep( _whichPoly, j );
    }
}

fun void onChangeType()
{
    while( true )
    {
        changeType => now;
        _polyType => polyType[_whichPoly];
    }
}

fun void onChangeSample()
{
    while( true )
    {
        changeSample => now;
        me.dir() + _newPath => drum[_whichPoly].read;
        drum[_whichPoly].samples() => drum[_whichPoly].pos;
    }
}

fun void onEditVertex()
{
    while( true )
    {
        editVertex => now;
        _whichPoly * MAX_N + _whichV => int s;
        _editPitch => pitch[s];
        _editRate => rate[s];
        _editGain => gain[s];
    }
}

fun void onTogglePlayback()
{
    while( true )
    {
        togglePlayback => now;
        _playbackActive => playing;
    }
}

spork ~ onChangeN();
spork ~ onChangeType();
spork ~ onChangeSample();
spork ~ onEditVertex();
spork ~ onTogglePlayback();

// the clock: step j of a polygon of N steps sounds at beat 4j/N of the bar
while( true )
{
    TICK => now;
    if( playing )
    {
        beat + (TICK / second) * _bpm / 60.0 => beat;
        if( beat >= 4.0 )
        {
            beat - 4.0 => beat;
            for( 0 => int p; p < NUM_POLY; p++ )
                0 => nextStep[p];
        }
        for( 0 => int p; p < NUM_POLY; p++ )
        {
            while( nextStep[p] < polyN[p] && beat >= 4.0 * nextStep[p] / polyN[p] )
            {
                playStep( p, nextStep[p] );
                nextStep[p]++;
            }
        }
        beat => _position;
    }
}
