/*
 * Runs a polygon step sequencer: up to eight concentric rings of vertices, each vertex a step with
 * its own pitch, rate and gain, played by a ChucK script and drawn as scaled objects in the scene.
 * Start builds the per-polygon model arrays first, then the vertex objects sized from them, then
 * the ChucK syncers, then one LineRenderer per ring. Each frame, Update handles at most one key,
 * edits the model, and pushes the change to ChucK by writing globals and then broadcasting a named
 * event. It then places and colors every vertex from the position value ChucK reports. The model
 * arrays, m_polygons and the ChucK globals have to change together, which AdjustN does when a
 * polygon's size changes.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class PolySequencer5 : MonoBehaviour
{
  public GameObject the_vertexPrefab;
  public Material line_mat_pf;
  public GameObject vertex_flash_pf;
  public GameObject halo_pf;
  // particle systems
  ParticleSystem Flash;
  GameObject halo;
  ParticleSystem halo_ps;

  public InputField mainInputField;

  /// <summary>
  /// Must stay in step with the eight vertex syncers and the _currentV0.._currentV7 globals.
  /// </summary>
  int num_poly = 8;
  /// <summary>
  /// Indexed as [polygon][vertex]. Each inner array's length matches m_seqPolyN for that polygon,
  /// and Update, ColorVertex and the halo all index into it with that count.
  /// </summary>
  GameObject[][] m_polygons;
  Renderer m_renderer;
  /// <summary>
  /// Both colors share hue 135°; only saturation differs, 0.05 against 0.8.
  /// </summary>
  Color base_color = Color.HSVToRGB(135f/360f, 0.05f, 0.75f);
  Color flash_color = Color.HSVToRGB(135f/360f, 0.8f, 0.75f);

  // visual parameters
  public float r = 10f; // radius
  public float h = 5f; // height
  /// <summary>
  /// Radius step between rings: polygon i sits on a circle of radius r + spread*i, so with the
  /// defaults ring 0 is at radius 10 and ring 7 at 45.
  /// </summary>
  public float spread = 5f;
  public float lineWidth = 0.25f;
  public float wobbleDepth = 2.5f; // vertical wobble
  public float wobbleSpeed = 1f;
  public float sizeScale = 20f; // vertex size per unit of gain
  public float intensity = 2f;
  GameObject[] all_lines;
  GameObject go;
  LineRenderer lr;
  public bool linesOn = true;
  public bool helixMode;
  public bool haloOn;
  int polyType;

  string input;
  public float bpm = 80f;
  /// <summary>
  /// One index shared by all polygons, so stepping the sample on one polygon continues from
  /// wherever the last change on any polygon left it.
  /// </summary>
  private int filename_ix = 0;
  /// <summary>
  /// Names sent to ChucK as _newPath; changeSample wraps the index over these 14 entries.
  /// </summary>
  private static string[] filenames = {
   "Kick.wav",
   "Clap1.wav",
   "Clap2.wav",
   "Hat.wav",
   "Snare1.wav",
  "Snare2.wav",
  "Stick.wav",
   "Crash1.wav",
  "Crash2.wav",
  "Tom.wav",
   "Roll3.wav",
   "Roll4.wav",
   "Roll5.wav",
   "Roll6.wav",
};
  /// <summary>
  /// MIDI note numbers given to new vertices by position: vertex j starts at Amaj[j]. The eight
  /// entries match the cap of eight vertices that AdjustN enforces.
  /// </summary>
  static int[] Amaj = {57,61,64,65,67,69,71,73};
  /// <summary>
  /// Twelve fully saturated hues at 30° steps, indexed by ColorVertex.
  /// </summary>
  Color[] color_key;
  /// <summary>
  /// Mirrors ChucK's _playbackActive as 1 or 0; Space flips it.
  /// </summary>
  int playbackActive = 1;
  [SerializeField] GameObject bpmTextObj;

  public GameObject GUI;
  public GameObject EditFeedbackUI;
  public GameObject PolyText; // for poly feedback
  public GameObject VertexText; // for vertex feedback
  Canvas GUICanvas;
  public CanvasGroup PCanvas; // for poly changes
  public CanvasGroup VCanvas; // for vertex changes
  TextMeshProUGUI PText; // for poly changes
  TextMeshProUGUI VText; // for vertex changes

  /// <summary>
  /// One selected vertex per polygon, so switching polygons keeps each polygon's own selection.
  /// </summary>
  int[] m_selectedVertex;
  int[] currentVertices;
  int m_selectedPoly = 0;

  // source time values
  ChuckFloatSyncer m_ckCurrentPosition;
  ChuckIntSyncer m_ckCurrentVertex0;
  ChuckIntSyncer m_ckCurrentVertex1;
  ChuckIntSyncer m_ckCurrentVertex2;
  ChuckIntSyncer m_ckCurrentVertex3;
  ChuckIntSyncer m_ckCurrentVertex4;
  ChuckIntSyncer m_ckCurrentVertex5;
  ChuckIntSyncer m_ckCurrentVertex6;
  ChuckIntSyncer m_ckCurrentVertex7;

  // model data
  int [][] m_seqPitch;
  float [][] m_seqRate;
  float [][] m_seqGain;
  /// <summary>
  /// Vertex count per polygon, from 0 to 8; every other per-polygon array is sized from it.
  /// </summary>
  int [] m_seqPolyN;
  /// <summary>
  /// Sent to ChucK as _polyType. changeType labels 1 as synth and anything else as drum, and
  /// ColorVertex chooses its color rule from it.
  /// </summary>
  int [] m_seqType;
  string [] m_seqSample;

  // Start is called before the first frame update
  void Start()
  {
    // init model data
    InitSequence();
    // init visuals
    InitGraphics();
    // init audio processing
    InitAudio();
    // init polygon lines
    InitLines();
  }

  /// <summary>
  /// Every polygon starts empty (N = 0, type 2), so the inner pitch, rate and gain arrays have
  /// length zero and the vertex loop does no work until AdjustN grows a polygon.
  /// </summary>
  void InitSequence()
  {
    // default model data
    m_seqPolyN = new int[num_poly];
    m_seqType = new int[num_poly];
    m_seqSample = new string[num_poly];
    for( int i = 0; i < num_poly; i++ )
    {
      m_seqPolyN[i] = 0;
      m_seqType[i] = 2;
      m_seqSample[i] = "data/ping.wav";
    }

    // default model data
    m_seqPitch = new int[num_poly][];
    m_seqRate = new float[num_poly][];
    m_seqGain = new float[num_poly][];
    // models per polygon
    for( int i = 0; i < num_poly; i++ )
    {
      m_seqPitch[i] = new int[m_seqPolyN[i]];
      m_seqRate[i] = new float[m_seqPolyN[i]];
      m_seqGain[i] = new float[m_seqPolyN[i]];
      // models per vertex
      for( int j = 0; j < m_seqPolyN[i]; j++ )
      {
        // These defaults (Amaj[j], rate 1, gain 0.1) are the same values AdjustN gives a newly
        // added vertex.
        m_seqPitch[i][j] = Amaj[j];
        m_seqRate[i][j] = 1f;
        m_seqGain[i][j] = 0.1f;
      }
    }

    m_selectedVertex = new int[num_poly];
  }

  /// <summary>
  /// Must run after InitSequence, since vertex count, radius and scale all come from the model
  /// arrays.
  /// </summary>
  void InitGraphics()
  {
    GUICanvas = GUI.GetComponent<Canvas>();
    PCanvas = EditFeedbackUI.GetComponent<CanvasGroup>();
    PText = PolyText.GetComponent<TextMeshProUGUI>();
    VText = VertexText.GetComponent<TextMeshProUGUI>();

    color_key = new Color[12];
    for (int i = 0; i < 12; i++)
    {
      // Hue i/12 with HDR allowed; for example, index 4 is hue 120°.
      color_key[i] = Color.HSVToRGB(i/12f, 1f, 1f, true);
    }
    // visual init
    m_polygons = new GameObject[num_poly][];
    // add halo
    halo = Instantiate(halo_pf,
                       new Vector3(0f,0f,0f),
                       Quaternion.identity);
    // set halo to off by default
    halo.SetActive(false);
    halo_ps = halo.GetComponent<ParticleSystem>();
    for(int i = 0; i < num_poly; i++)
    {
      m_polygons[i] = new GameObject[m_seqPolyN[i]];
      for( int j = 0; j < m_seqPolyN[i]; j++)
      {
        // Vertices are spaced evenly at 2π/N; for example, N = 4 gives 90° steps starting on the
        // +x axis.
        float angle = 2 * Mathf.PI / m_seqPolyN[i];
        float x = (r+spread*i) * Mathf.Cos(-1*angle*j);
        float y = h;
        float z = (r+spread*i) * Mathf.Sin(-1*angle*j);
        GameObject o = Instantiate(the_vertexPrefab,
                       new Vector3(x, y, z),
                       Quaternion.Euler(0f,180f,0f));
        // Size is linear in gain: the default 0.1 with sizeScale 20 gives scale 2. AdjustGain
        // keeps this in step after edits.
        o.transform.localScale = new Vector3(sizeScale*m_seqGain[i][j],
                                             sizeScale*m_seqGain[i][j],
                                             sizeScale*m_seqGain[i][j]);
        Renderer rend = o.GetComponent<Renderer>();
        // Accessing Renderer.material gives this renderer its own material instance, so the tint
        // applies to this vertex only.
        rend.material.color = base_color * intensity; // MAX HDR!
        m_polygons[i][j] = o;
      }
    }
  }

  /// <summary>
  /// Each _currentVk global gets its own ChuckIntSyncer on this GameObject, read back in Update.
  /// _position drives all vertex motion and step lighting.
  /// </summary>
  void InitAudio()
  {
    // init audio processing
    GetComponent<ChuckSubInstance>().RunFile("polySeq.ck", true);
    // expose time value from audio
    m_ckCurrentPosition = gameObject.AddComponent<ChuckFloatSyncer>();
    m_ckCurrentPosition.SyncFloat(GetComponent<ChuckSubInstance>(), "_position");
    m_ckCurrentVertex0 = gameObject.AddComponent<ChuckIntSyncer>();
    m_ckCurrentVertex0.SyncInt(GetComponent<ChuckSubInstance>(), "_currentV0");
    m_ckCurrentVertex1 = gameObject.AddComponent<ChuckIntSyncer>();
    m_ckCurrentVertex1.SyncInt(GetComponent<ChuckSubInstance>(), "_currentV1");
    m_ckCurrentVertex2 = gameObject.AddComponent<ChuckIntSyncer>();
    m_ckCurrentVertex2.SyncInt(GetComponent<ChuckSubInstance>(), "_currentV2");
    m_ckCurrentVertex3 = gameObject.AddComponent<ChuckIntSyncer>();
    m_ckCurrentVertex3.SyncInt(GetComponent<ChuckSubInstance>(), "_currentV3");
    m_ckCurrentVertex4 = gameObject.AddComponent<ChuckIntSyncer>();
    m_ckCurrentVertex4.SyncInt(GetComponent<ChuckSubInstance>(), "_currentV4");
    m_ckCurrentVertex5 = gameObject.AddComponent<ChuckIntSyncer>();
    m_ckCurrentVertex5.SyncInt(GetComponent<ChuckSubInstance>(), "_currentV5");
    m_ckCurrentVertex6 = gameObject.AddComponent<ChuckIntSyncer>();
    m_ckCurrentVertex6.SyncInt(GetComponent<ChuckSubInstance>(), "_currentV6");
    m_ckCurrentVertex7 = gameObject.AddComponent<ChuckIntSyncer>();
    m_ckCurrentVertex7.SyncInt(GetComponent<ChuckSubInstance>(), "_currentV7");
  }

  /// <summary>
  /// Creates one LineRenderer per polygon on its own new GameObject, starting with no points;
  /// Update fills or clears it each frame.
  /// </summary>
  void InitLines()
  {
    all_lines = new GameObject[num_poly];

    for(int i = 0; i < num_poly; i++)
    {
      all_lines[i] = new GameObject();
      all_lines[i].AddComponent<LineRenderer>();
      LineRenderer lr = all_lines[i].GetComponent<LineRenderer>();
      lr.positionCount = 0;
      lr.SetWidth(lineWidth, lineWidth);
      lr.material = line_mat_pf;
      lr.loop = true;
    }
  }

  // Update is called once per frame
  void Update()
  {
    // handle input
    if (Input.GetKeyDown("left")){
      // The branches form a single else-if chain, so only one key is handled per frame. Left and
      // right wrap the selection; for example, left from 0 goes to 7.
      m_selectedPoly--;
      if (m_selectedPoly < 0){
        m_selectedPoly = num_poly-1;
      }
    }
    else if (Input.GetKeyDown("right")){
      m_selectedPoly++;
      if (m_selectedPoly >= num_poly){
        m_selectedPoly = 0;
      }
    }
    else if (Input.GetKeyDown(KeyCode.Alpha0)) // key code is 48
    {
      // Keys 0–2 set the selected polygon's type directly.
      changeType(m_selectedPoly, 0);
    }
    else if (Input.GetKeyDown(KeyCode.Alpha1)) // key code is 49
    {
      changeType(m_selectedPoly, 1);
    }
    else if (Input.GetKeyDown(KeyCode.Alpha2)) // key code is 50
    {
      changeType(m_selectedPoly, 2);
    }
    else if (Input.GetKeyDown("up")){
        AdjustN(m_selectedPoly, true);
    }
    else if (Input.GetKeyDown("down")){
      // AdjustN's decrease path is only entered for a nonzero count, because it shrinks the inner
      // arrays by one.
      if (m_seqPolyN[m_selectedPoly] != 0){
        AdjustN(m_selectedPoly, false);
      }
    }
    else if (Input.GetKeyDown(KeyCode.A)){ // to the left
      // Activates the halo, but the halo block later in this frame sets its active state again
      // from haloOn.
      if (!halo.activeSelf){
        halo.SetActive(true);
      }
      m_selectedVertex[m_selectedPoly]--;
      if (m_selectedVertex[m_selectedPoly] < 0){
        // Wraps to the last vertex. With N = 0 this gives -1, which is never used as an index,
        // because the Adjust methods return early on an empty polygon and the halo takes its ring
        // branch.
        m_selectedVertex[m_selectedPoly] = m_seqPolyN[m_selectedPoly]-1;
      }
    }
    else if (Input.GetKeyDown(KeyCode.D)){
      if (!halo.activeSelf){
        halo.SetActive(true);
      }
      m_selectedVertex[m_selectedPoly]++;
      if (m_selectedVertex[m_selectedPoly] >= m_seqPolyN[m_selectedPoly]){
        m_selectedVertex[m_selectedPoly] = 0;
      }
    }
    else if (Input.GetKeyDown(KeyCode.W)){
      // W/S, Q/E and F/G edit the gain, rate and pitch of the selected vertex.
      AdjustGain(m_selectedPoly, m_selectedVertex[m_selectedPoly], true);
    }
    else if (Input.GetKeyDown(KeyCode.S)){
      AdjustGain(m_selectedPoly, m_selectedVertex[m_selectedPoly], false);
    }
    else if (Input.GetKeyDown(KeyCode.Q)){
      AdjustRate(m_selectedPoly, m_selectedVertex[m_selectedPoly], true);
    }
    else if (Input.GetKeyDown(KeyCode.E)){
      AdjustRate(m_selectedPoly, m_selectedVertex[m_selectedPoly], false);
    }
    else if (Input.GetKeyDown(KeyCode.F)){
      AdjustPitch(m_selectedPoly, m_selectedVertex[m_selectedPoly], true);
    }
    else if (Input.GetKeyDown(KeyCode.G)){
      AdjustPitch(m_selectedPoly, m_selectedVertex[m_selectedPoly], false);
    }
    else if (Input.GetKeyDown(KeyCode.O)){
      haloOn = !haloOn;
    }
    else if (Input.GetKeyDown(KeyCode.LeftBracket)){
      changeSample(m_selectedPoly, true);
    }
    else if (Input.GetKeyDown(KeyCode.RightBracket)){
      changeSample(m_selectedPoly, false);
    }
    else if (Input.GetKeyDown(KeyCode.L)){
      linesOn = !linesOn;
    }
    else if (Input.GetKeyDown(KeyCode.M)){
      helixMode = !helixMode;
    }
    else if (Input.GetKeyDown(KeyCode.Comma)){
      changeBPM(false);
    }
    else if (Input.GetKeyDown(KeyCode.Period)){
      changeBPM(true);
    }
    else if (Input.GetKeyDown(KeyCode.Space))
    {
      // Flips playbackActive and writes it to ChucK before broadcasting togglePlayback, so the
      // script sees the new value when the event fires.
      if(playbackActive == 1){
          playbackActive = 0;
          GetComponent<ChuckSubInstance>().SetInt("_playbackActive", playbackActive);
          GetComponent<ChuckSubInstance>().BroadcastEvent("togglePlayback");
      }
      else if(playbackActive == 0){
        playbackActive = 1;
        GetComponent<ChuckSubInstance>().SetInt("_playbackActive", playbackActive);
        GetComponent<ChuckSubInstance>().BroadcastEvent("togglePlayback");
      }
    }

    // Pushes the UI tempo to ChucK every frame, so _bpm follows edits made through the UI
    // component as well as those from the comma and period keys.
    updateBPM();
    // update model data
    currentVertices = new int[num_poly];
    // Index k takes _currentVk.
    currentVertices[0] = m_ckCurrentVertex0.GetCurrentValue();
    currentVertices[1] = m_ckCurrentVertex1.GetCurrentValue();
    currentVertices[2] = m_ckCurrentVertex2.GetCurrentValue();
    currentVertices[3] = m_ckCurrentVertex3.GetCurrentValue();
    currentVertices[4] = m_ckCurrentVertex4.GetCurrentValue();
    currentVertices[5] = m_ckCurrentVertex5.GetCurrentValue();
    currentVertices[6] = m_ckCurrentVertex6.GetCurrentValue();
    currentVertices[7] = m_ckCurrentVertex7.GetCurrentValue();

    for(int i = 0; i < num_poly; i++)
    {
      Vector3[] positions = new Vector3[m_seqPolyN[i]];
      // When N is 0 the inner loop does not run, so this angle goes unused.
      float angle = 2 * Mathf.PI / m_seqPolyN[i];
      for( int j = 0; j < m_seqPolyN[i]; j++)
      {

        if(helixMode)
        {
        // Helix mode scales each vertex's angle by its own index: angle*j*pos*N*0.25 reduces to
        // 2π·j·pos/4. Vertex 0 therefore stays at angle 0, and vertex j turns j times as fast as
        // vertex 1.
        float x = (r+spread*i) * Mathf.Cos(-1*angle*j*m_ckCurrentPosition.GetCurrentValue()*m_seqPolyN[i]*0.25f);
        float y = h;
        float z = (r+spread*i) * Mathf.Sin(-1*angle*j*m_ckCurrentPosition.GetCurrentValue()*m_seqPolyN[i]*0.25f);
        positions[j] = new Vector3(x, y, z);
        m_polygons[i][j].transform.position =
            positions[j];
        }
        else{
          // Ring mode adds one shared offset, angle*pos*N*0.25 = 2π·pos/4, so every ring turns a
          // quarter revolution per unit of _position whatever its N; for example, pos 2 rotates
          // all rings by 180°.
          float x = (r+spread*i) * Mathf.Cos(-1*angle*j -
              angle*(m_ckCurrentPosition.GetCurrentValue()*m_seqPolyN[i]*0.25f));
          float y = h;
          float z = (r+spread*i) * Mathf.Sin(-1*angle*j -
              angle*(m_ckCurrentPosition.GetCurrentValue()*m_seqPolyN[i]*0.25f));
          positions[j] = new Vector3(x, y, z);
          m_polygons[i][j].transform.position =
              positions[j];
        }

        // ColorVertex resets the emission color of every vertex each frame, so the bright step
        // lasts only while its step test holds.
        ColorVertex(i, j, m_ckCurrentPosition.GetCurrentValue());
      }
      LineRenderer lr = all_lines[i].GetComponent<LineRenderer>();
      // A closed outline needs at least three points. The width follows the first vertex's gain,
      // which is present because N > 2.
      if(linesOn & m_seqPolyN[i] > 2){
        lr.material = line_mat_pf;
        lr.positionCount = m_seqPolyN[i];
        lr.SetWidth(m_seqGain[i][0], m_seqGain[i][0]);
        lr.SetPositions(positions);
        lr.loop = true;
      }
      else{
        lr.positionCount = 0;
      }
    }

    if(haloOn)
    {
      // With an empty selected polygon, the halo becomes a ring at the origin, scaled in x and z
      // by half that ring's radius, at half opacity. Otherwise it sits on the selected vertex at
      // full opacity with shorter-lived particles.
      if(m_seqPolyN[m_selectedPoly] < 1)
      {
        halo.SetActive(true);
        halo.transform.position = new Vector3(0,0,0);
        halo.transform.localScale = new Vector3((spread*m_selectedPoly+r)*0.5f, 1f, (spread*m_selectedPoly+r)*0.5f);
        var main = halo_ps.main;
        main.startSize = 0.5f;
        main.startLifetime = 1f;
        ParticleSystem.TrailModule trails = halo_ps.trails;
        Gradient grad = new Gradient();
        grad.SetKeys(new GradientColorKey[] { new GradientColorKey(new Color(1f, 0.5646763f, 0f, 0.5f), 0.0f) },
          new GradientAlphaKey[] { new GradientAlphaKey(0.5f, 0.0f) });
        trails.colorOverLifetime = grad;
      }else{
        halo.SetActive(true);
        // m_selectedVertex stays within this polygon's vertices, because A/D wrap it over N and
        // AdjustN clamps it after a resize.
        Transform t = m_polygons[m_selectedPoly][m_selectedVertex[m_selectedPoly]].transform;
        halo.transform.position = t.position;
        halo.transform.localScale = new Vector3(1f,1f,1f);
        var main = halo_ps.main;
        main.startSize = 0.5f;
        main.startLifetime = 0.75f;
        ParticleSystem.TrailModule trails = halo_ps.trails;
        Gradient grad = new Gradient();
        grad.SetKeys(new GradientColorKey[] { new GradientColorKey(new Color(1f, 0.5646763f, 0f, 1f), 0.0f) },
          new GradientAlphaKey[] { new GradientAlphaKey(1.0f, 0.0f) });
        trails.colorOverLifetime = grad;
      }
    }else{
      halo.SetActive(false);
    }

    // fade out visual feedback for edits
    if(PCanvas.alpha > 0f)
    {
      // Feedback panels fade by one alpha unit per second, so a message shown at alpha 1
      // disappears after about a second.
      PCanvas.alpha -= Time.deltaTime*1f;
    }
    if(VCanvas.alpha > 0f)
    {
      VCanvas.alpha -= Time.deltaTime*1f;
    }
  }

  /// <summary>
  /// Grows or shrinks one polygon by one vertex, within 0 to 8, and rebuilds its model arrays and
  /// vertex objects. At 8, an increase returns before anything else, leaving ChucK, the arrays and
  /// the feedback text unchanged. Callers must not shrink an empty polygon.
  /// </summary>
  void AdjustN(int which, bool increase){
    if(increase){
      if(m_seqPolyN[which] == 8){
        m_seqPolyN[which] = 8;
        return;
      }else{
        m_seqPolyN[which]++;
      }
    }
    else{
      if(m_seqPolyN[which] == 0){
        m_seqPolyN[which] = 0;
      }
      else{
        m_seqPolyN[which]--;
      }
    }
    // keep the selection on a vertex of the new size
    m_selectedVertex[which] = Mathf.Clamp(m_selectedVertex[which], 0, Mathf.Max(m_seqPolyN[which]-1, 0));
    // update Chuck array
    GetComponent<ChuckSubInstance>().SetInt("_whichPoly", which);
    GetComponent<ChuckSubInstance>().SetInt("_polyType", m_seqType[which]);
    GetComponent<ChuckSubInstance>().SetInt("_N", m_seqPolyN[which]);
    GetComponent<ChuckSubInstance>().BroadcastEvent("changeN");

    // resize model data
    int [] temp_pitches;
    float [] temp_rates;
    float [] temp_gains;
    if(increase){
      // Old entries are copied and the new last vertex gets defaults; for example, growing from 3
      // to 4 vertices sets pitch Amaj[3] = 65.
      temp_pitches = new int[m_seqPitch[which].Length+1];
      temp_rates = new float[m_seqRate[which].Length+1];
      temp_gains = new float[m_seqGain[which].Length+1];
      for( int i = 0; i < m_seqRate[which].Length; i++ )
      {
        temp_pitches[i] = m_seqPitch[which][i];
        temp_rates[i] = m_seqRate[which][i];
        temp_gains[i] = m_seqGain[which][i];
      }
      temp_pitches[temp_pitches.Length-1] = Amaj[temp_pitches.Length-1];
      temp_rates[temp_rates.Length-1] = 1f;
      temp_gains[temp_gains.Length-1] = 0.1f;
    }
    else{
      temp_pitches = new int[m_seqPitch[which].Length-1];
      temp_rates = new float[m_seqRate[which].Length-1];
      temp_gains = new float[m_seqGain[which].Length-1];
      // Shrinking drops the last vertex's data and keeps the rest in order.
      for( int i = 0; i < m_seqRate[which].Length-1; i++ )
      {
        temp_pitches[i] = m_seqPitch[which][i];
        temp_rates[i] = m_seqRate[which][i];
        temp_gains[i] = m_seqGain[which][i];
      }
    }
    m_seqPitch[which] = temp_pitches;
    m_seqRate[which] = temp_rates;
    m_seqGain[which] = temp_gains;

    // resize visuals
    foreach (GameObject child in m_polygons[which]) {
			 Destroy(child);
		}
    m_polygons[which] = new GameObject[m_seqPolyN[which]];
    for( int j = 0; j < m_seqPolyN[which]; j++)
    {
      float angle = 2 * Mathf.PI / m_seqPolyN[which];
      float x = (r+spread*which) * Mathf.Cos(-1*angle*j);
      float y = h;
      float z = (r+spread*which) * Mathf.Sin(-1*angle*j);
      GameObject o = Instantiate(the_vertexPrefab,
                     new Vector3(x, y, z),
                     Quaternion.Euler(0f,180f,0f));
      o.transform.localScale = new Vector3(sizeScale*m_seqGain[which][j],
                                           sizeScale*m_seqGain[which][j],
                                           sizeScale*m_seqGain[which][j]);
      m_polygons[which][j] = o;
    }

    // visual feedback
    PCanvas.alpha = 1f;
    PText.text = "Polygon #" + which.ToString() + " size changed to: " + m_seqPolyN[which].ToString();
  }

  /// <summary>
  /// Stores the type and sends it to ChucK, together with the polygon's index and current count,
  /// before the changeType event.
  /// </summary>
  void changeType(int which, int type){
    m_seqType[which] = type;
    GetComponent<ChuckSubInstance>().SetInt("_whichPoly", which);
    GetComponent<ChuckSubInstance>().SetInt("_polyType", type);
    GetComponent<ChuckSubInstance>().SetInt("_N", m_seqPolyN[which]);
    GetComponent<ChuckSubInstance>().BroadcastEvent("changeType");

    // visual feedback
    PCanvas.alpha = 1f;
    string temp_type;
    // Only type 1 is labelled synth; types 0 and 2 both display as drum.
    if(m_seqType[which] == 1)
    {
      temp_type = "synth";
    } else{
      temp_type = "drum";
    }
    PText.text = "Polygon #" + which.ToString() + " type changed to: " + temp_type;
  }

  /// <summary>
  /// [ passes true and steps the shared index back; ] steps it forward. Both directions wrap.
  /// </summary>
  void changeSample(int which, bool isLeft){
    if(!isLeft){
      filename_ix++;
      if(filename_ix >= filenames.Length)
      {
        filename_ix = 0;
      }
    }else{
      filename_ix--;
      if(filename_ix < 0)
      {
        filename_ix = filenames.Length - 1;
      }
    }
    GetComponent<ChuckSubInstance>().SetInt("_whichPoly", which);
    GetComponent<ChuckSubInstance>().SetString("_newPath", filenames[filename_ix]);
    GetComponent<ChuckSubInstance>().SetInt("_N", m_seqPolyN[which]);
    GetComponent<ChuckSubInstance>().BroadcastEvent("changeSample");
    // visual feedback
    PCanvas.alpha = 1f;
    PText.text = "Polygon #" + which.ToString()
      + " sample filepath changed to: " + filenames[filename_ix];
  }

  /// <summary>
  /// F (true) lowers and G raises the pitch by one semitone, clamped to MIDI 36..96. Every vertex
  /// edit sends all three values of the vertex, not just the changed one.
  /// </summary>
  void AdjustPitch(int whichP, int whichV, bool isLeft)
  {
    if(m_seqPolyN[whichP] == 0){
      return;
    }
    if(!isLeft){
      m_seqPitch[whichP][whichV]++;
      if(m_seqPitch[whichP][whichV] > 96)
      {
        m_seqPitch[whichP][whichV] = 96;
      }
    }
    else{
      m_seqPitch[whichP][whichV]--;
      if(m_seqPitch[whichP][whichV] < 36)
      {
        m_seqPitch[whichP][whichV] = 36;
      }
    }

    // visual feedback
    VCanvas.alpha = 1f;
    VText.text = "Vertex #" + whichV.ToString()
    + " of Polygon # " + whichP.ToString() + " was edited:\n"
    + " Pitch: " + m_seqPitch[whichP][whichV].ToString();

      // All five globals are written before editVertex is broadcast, so the script receives a
      // complete vertex record.
      GetComponent<ChuckSubInstance>().SetInt("_whichPoly", whichP);
      GetComponent<ChuckSubInstance>().SetInt("_whichV", whichV);
      GetComponent<ChuckSubInstance>().SetInt("_editPitch", m_seqPitch[whichP][whichV]);
      GetComponent<ChuckSubInstance>().SetFloat("_editRate", m_seqRate[whichP][whichV]);
      GetComponent<ChuckSubInstance>().SetFloat("_editGain", m_seqGain[whichP][whichV]);
      GetComponent<ChuckSubInstance>().BroadcastEvent("editVertex");
  }
  /// <summary>
  /// Q (true) multiplies the rate by 1.1 and E by 0.9, kept within 0.1..2.5; for example, pressing
  /// Q twice from 1 gives 1.1, then 1.21.
  /// </summary>
  void AdjustRate(int whichP, int whichV, bool isLeft)
  {
    if(m_seqPolyN[whichP] == 0){
      return;
    }
    if(!isLeft){
      m_seqRate[whichP][whichV] *= 0.9f;
      if(m_seqRate[whichP][whichV] < 0.1f )
      {
        m_seqRate[whichP][whichV] = 0.1f;
      }
    }
    else{
      m_seqRate[whichP][whichV] *= 1.1f;
      if(m_seqRate[whichP][whichV] > 2.5f)
      {
        m_seqRate[whichP][whichV] = 2.5f;
      }
    }

    // visual feedback
    VCanvas.alpha = 1f;
    VText.text = "Vertex #" + whichV.ToString()
    + " of Polygon # " + whichP.ToString() + " was edited:\n"
    + " Rate: " + m_seqRate[whichP][whichV].ToString();

      GetComponent<ChuckSubInstance>().SetInt("_whichPoly", whichP);
      GetComponent<ChuckSubInstance>().SetInt("_whichV", whichV);
      GetComponent<ChuckSubInstance>().SetInt("_editPitch", m_seqPitch[whichP][whichV]);
      GetComponent<ChuckSubInstance>().SetFloat("_editRate", m_seqRate[whichP][whichV]);
      GetComponent<ChuckSubInstance>().SetFloat("_editGain", m_seqGain[whichP][whichV]);
      GetComponent<ChuckSubInstance>().BroadcastEvent("editVertex");
  }
  /// <summary>
  /// W scales gain by 1.1 up to a cap of 1, and S scales it by 0.9. Because the steps are relative,
  /// going from 0.1 takes 25 presses of W to reach the cap (0.1*1.1^25 ≈ 1.08, clamped to 1).
  /// </summary>
  void AdjustGain(int whichP, int whichV, bool isUp)
  {
    if(m_seqPolyN[whichP] == 0){
      return;
    }
    if(isUp){
      m_seqGain[whichP][whichV] *= 1.1f;
      if(m_seqGain[whichP][whichV] > 1f)
      {
        m_seqGain[whichP][whichV] = 1f;
      }
    }
    else{
      m_seqGain[whichP][whichV] *= 0.9f;
      if(m_seqGain[whichP][whichV] < 0f)
      {
        m_seqGain[whichP][whichV] = 0f;
      }
    }
    // Vertex size follows gain, so a gain of 1 gives scale 20.
    m_polygons[whichP][whichV].transform.localScale = new Vector3(sizeScale*m_seqGain[whichP][whichV],
                                                                  sizeScale*m_seqGain[whichP][whichV],
                                                                  sizeScale*m_seqGain[whichP][whichV]);
    // visual feedback
    VCanvas.alpha = 1f;
    VText.text = "Vertex #" + whichV.ToString() + " of Polygon # " + whichP.ToString() + " was edited:\n"
    + " Gain: " + m_seqGain[whichP][whichV].ToString();

      GetComponent<ChuckSubInstance>().SetInt("_whichPoly", whichP);
      GetComponent<ChuckSubInstance>().SetInt("_whichV", whichV);
      GetComponent<ChuckSubInstance>().SetInt("_editPitch", m_seqPitch[whichP][whichV]);
      GetComponent<ChuckSubInstance>().SetFloat("_editRate", m_seqRate[whichP][whichV]);
      GetComponent<ChuckSubInstance>().SetFloat("_editGain", m_seqGain[whichP][whichV]);
      GetComponent<ChuckSubInstance>().BroadcastEvent("editVertex");
  }

  /// <summary>
  /// Multiplies the vertex's current color by intensity under the same step test that ColorVertex
  /// uses.
  /// </summary>
  void FlashVertex(int i, int j, float pos)
  {
    Renderer rend = m_polygons[i][j].GetComponent<Renderer>();
    if(4*j == Mathf.Round(m_seqPolyN[i]*pos))
    {
      rend.material.color *= intensity; // MAX HDR!
    }
  }

  /// <summary>
  /// Chooses a hue from the vertex data. Synth polygons (type 1) use pitch class, so pitch 61 gives
  /// 61 % 12 = 1. Other types map rate through round((rate-0.1)*0.5): rate 1 gives 0, and rate 2.5
  /// gives round(1.2) = 1.
  /// </summary>
  void ColorVertex(int i, int j, float pos)
  {
    Renderer rend = m_polygons[i][j].GetComponent<Renderer>();
    int idx;
    if(m_seqType[i] == 1 ){
      idx = m_seqPitch[i][j] % 12;
    } else{
      idx = Mathf.RoundToInt((m_seqRate[i][j]-0.1f)*0.5f);
    }

    // Vertex j is lit when 4*j equals round(N*pos), that is, when pos is near 4j/N. For example,
    // with N = 4, vertex 2 is lit while 4*pos rounds to 8, which is pos from about 1.875 to 2.125.
    if(4*j == Mathf.Round(m_seqPolyN[i]*pos))
    {
      rend.material.SetColor("_EmissionColor", color_key[idx]*intensity);
    }
    else{
      rend.material.SetColor("_EmissionColor", color_key[idx]);
    }
  }

  /// <summary>
  /// The tempo comes from the feedbackUI_bpm component, not from the bpm field.
  /// </summary>
  void updateBPM(){
    float bpm = bpmTextObj.GetComponent<feedbackUI_bpm>().the_bpm;
    GetComponent<ChuckSubInstance>().SetFloat("_bpm", bpm);
  }

  /// <summary>
  /// Steps the UI tempo by one and sends it to ChucK at once; updateBPM then resends the same value
  /// each frame.
  /// </summary>
  void changeBPM(bool increase){
    feedbackUI_bpm bpmUI = bpmTextObj.GetComponent<feedbackUI_bpm>();
    if(increase){
      bpmUI.the_bpm++;
    }
    else{
      bpmUI.the_bpm--;
    }
    GetComponent<ChuckSubInstance>().SetFloat("_bpm", bpmUI.the_bpm);
  }

  /// <summary>
  /// Public counterparts of the L, M and O keys; Update reads these flags every frame.
  /// </summary>
  public void toggleLines()
  {
    linesOn = !linesOn;
  }

  public void toggleMode()
  {
      helixMode = !helixMode;
  }

  public void toggleHalo()
  {
    haloOn = !haloOn;
  }
}
