// Drives src/StreamingAssets/polySeq.ck as the C# sequencer does, and prints what it reads back.
global int _whichPoly;
global int _N;
global int _playbackActive;
global float _bpm;
global string _newPath;
global float _position;
global int _currentV0;
global int _currentV1;
global Event changeN;
global Event changeSample;
global Event togglePlayback;

Machine.add( me.dir() + "../src/StreamingAssets/polySeq.ck" ) => int script;
// twice: once for the script to start, once for its event handlers to wait
me.yield(); me.yield();
120.0 => _bpm;
0 => _whichPoly; 4 => _N; changeN.broadcast(); me.yield();
1 => _whichPoly; 3 => _N; changeN.broadcast(); me.yield();
0 => _whichPoly; "Kick.wav" => _newPath; changeSample.broadcast(); me.yield();
600::ms => now;
chout <= "0.6s " <= _position <= " " <= _currentV0 <= IO.newline();
1000::ms => now;
chout <= "1.6s " <= _position <= " " <= _currentV0 <= " " <= _currentV1 <= IO.newline();
0 => _playbackActive; togglePlayback.broadcast(); me.yield();
_position => float paused;
500::ms => now;
chout <= "paused " <= paused <= " " <= _position <= IO.newline();
1 => _playbackActive; togglePlayback.broadcast(); me.yield();
500::ms => now;
chout <= "resumed " <= _position <= IO.newline();
Machine.remove( script );
