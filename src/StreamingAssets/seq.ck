// seq.ck: what PolySequencer4 runs; it plays the same sequencer script as PolySequencer5.
Machine.add( me.dir() + "polySeq.ck" );
