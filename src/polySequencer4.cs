/*
 * Drives a ChucK step sequencer and its 3D view: eight concentric rings, each holding zero to
 * eight vertices with their own pitch, rate and gain. Start must run InitSequence before
 * InitGraphics, because the vertex objects are sized from m_seqPolyN; InitAudio and InitLines must
 * also run before Update, which reads their syncers and line objects. Each frame, Update handles
 * keys, pushes the bpm, rotates the vertices by the synced bar position, flashes the vertex under
 * the playhead, redraws the ring outlines, places the halo and fades the feedback text. Every edit
 * sets ChucK globals first and then broadcasts an event, so the script reads fresh values when it
 * reacts.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class PolySequencer4 : MonoBehaviour
{
    public GameObject the_vertexPrefab;
    public Material line_mat_pf;
    public GameObject vertex_flash_pf;
    public GameObject halo_pf;
    private ParticleSystem Flash;
    private GameObject halo;
    private ParticleSystem halo_ps;
    /// <summary>
    /// Number of rings; Update fills currentVertices from exactly eight syncers, so a different
    /// count needs matching syncers.
    /// </summary>
    private int num_poly = 8;

    /// <summary>
    /// Vertex objects per ring; each inner length is kept equal to m_seqPolyN[i] by InitGraphics
    /// and AdjustN, and Update indexes them with j below that count.
    /// </summary>
    GameObject[][] m_polygons;
    Renderer m_renderer;
    /// <summary>
    /// One LineRenderer holder per ring, drawn as a closed outline through that ring's vertices.
    /// </summary>
    GameObject[] all_lines;

    GameObject go;
    LineRenderer lr;
    public bool helixMode = false;

    [SerializeField] private GameObject bpmTextObj;

    /// <summary>
    /// Both colours share hue 135 degrees and differ in saturation, so a flash reads as the same
    /// green made vivid.
    /// </summary>
    Color base_color = Color.HSVToRGB(135 / 360f, 0.05f, 0.75f);
    Color flash_color = Color.HSVToRGB(135 / 360f, 0.8f, 0.75f);

    /// <summary>
    /// Ring i has radius r + spread * i; with the defaults, ring 3 sits at 10 + 5 * 3 = 25.
    /// </summary>
    public float r = 10f;
    public float h = 5f; // height
    public float spread = 5f;
    public float lineWidth = 0.25f;
    public float wobbleDepth = 2.5f;
    public float wobbleSpeed = 1f;
    /// <summary>
    /// Vertex scale is sizeScale times gain, so the default gain 0.1 gives scale 2.
    /// </summary>
    public float sizeScale = 20f;
    public float intensity = 5f;
    public bool linesOn = true;

    /// <summary>
    /// 1 while playing and 0 while paused; Space flips it and sends it to ChucK as _playbackActive.
    /// </summary>
    int playbackActive = 1;

    public GameObject GUI;
    public GameObject EditFeedbackUI;
    public GameObject PolyText;
    public GameObject VertexText;
    public float bpm = 80f;


    Canvas GUICanvas;
    /// <summary>
    /// PCanvas is overwritten in InitGraphics with EditFeedbackUI's CanvasGroup, while VCanvas
    /// keeps its inspector value.
    /// </summary>
    public CanvasGroup PCanvas;
    public CanvasGroup VCanvas;
    TMPro.TextMeshProUGUI PText;
    TMPro.TextMeshProUGUI VText;


    /// <summary>
    /// Order matters: graphics read the counts built by InitSequence, and Update needs the syncers
    /// from InitAudio and the lines from InitLines.
    /// </summary>
    void Start()
    {
        InitSequence();
        InitGraphics();
        InitAudio();
        InitLines();
    }

    //-----------------------------------------------------------------------------
    // name: InitSequence()
    //-----------------------------------------------------------------------------
    void InitSequence()
    {
        // Every ring starts with zero vertices, so no vertex objects exist until the Up arrow adds
        // some.
        m_seqPolyN = new int[num_poly];
        m_seqPolyN[0] = 0;
        for (int i = 1; i < num_poly; i++)
        {
            m_seqPolyN[i] = 0;
        }

        m_seqPitch = new int[num_poly][];
        m_seqRate = new float[num_poly][];
        m_seqGain = new float[num_poly][];

        for (int i = 0; i < num_poly; i++)
        {
            // Inner arrays are sized to the ring's count; the defaults here (pitch 60, rate 1,
            // gain 0.1) match what AdjustN appends for a new vertex.
            m_seqPitch[i] = new int[m_seqPolyN[i]];
            m_seqRate[i] = new float[m_seqPolyN[i]];
            m_seqGain[i] = new float[m_seqPolyN[i]];

            for (int j = 0; j < m_seqPolyN[i]; j++)
            {
                m_seqPitch[i][j] = 60;
                m_seqRate[i][j] = 1.0f;
                m_seqGain[i][j] = 0.1f;
            }
        }

        // Selected vertex index per ring, starting at 0, so switching rings keeps each ring's own
        // selection.
        m_selectedVertex = new int[num_poly];
    }

    //-----------------------------------------------------------------------------
    // name: InitGraphics()
    //-----------------------------------------------------------------------------
    void InitGraphics()
    {
        //Init Canvas w/ UI RectTransform
        GUICanvas = GUI.GetComponent<Canvas>();
        PCanvas = EditFeedbackUI.GetComponent<CanvasGroup>();
        PText = PolyText.GetComponent<TMPro.TextMeshProUGUI>();
        VText = VertexText.GetComponent<TMPro.TextMeshProUGUI>();



        //Init Polygons
        m_polygons = new GameObject[num_poly][];
        // A single shared halo marks the current selection; Update activates and repositions it
        // every frame.
        halo = Instantiate(halo_pf, new Vector3(0, 0, 0), Quaternion.identity);
        halo.SetActive(false);
        halo_ps = halo.GetComponent<ParticleSystem>();

        for (int i = 0; i < num_poly; i++)
        {
            m_polygons[i] = new GameObject[m_seqPolyN[i]];

            for (int j = 0; j < m_seqPolyN[i]; j++)
            {
                // Vertices are spread evenly at 2π/N with negative angles; for N = 4, vertex 1
                // lands at (0, h, -radius).
                float angle = Mathf.PI * 2 / m_seqPolyN[i];
                GameObject vertex = Instantiate(the_vertexPrefab,
                    new Vector3((r + spread * i) * Mathf.Cos(j * angle * -1), // x
                    h + 0.0f, // y 
                                (r + spread * i) * Mathf.Sin(j * angle * -1)), // z
                                Quaternion.Euler(0, 180, 0));

                // Scale follows gain uniformly on all three axes.
                vertex.transform.localScale = new Vector3(sizeScale * m_seqGain[i][j], sizeScale * m_seqGain[i][j], sizeScale * m_seqGain[i][j]);
                Renderer rend = vertex.GetComponent<Renderer>();
                // FlashVertex replaces this colour from the first Update on, with either
                // flash_color * intensity or plain base_color.
                rend.material.color = base_color * intensity;
                m_polygons[i][j] = vertex;
            }
        }
    }
    void InitAudio()
    {
        GetComponent<ChuckSubInstance>().RunFile("seq.ck", true);
        // sync to current position – the place in the bar, in beats from 0 up to 4
        m_ckCurrentPosition = gameObject.AddComponent<ChuckFloatSyncer>();
        m_ckCurrentPosition.SyncFloat(GetComponent<ChuckSubInstance>(), "_position");

        // Each syncer mirrors ChucK's _currentV global for one ring; Update copies the eight
        // values into currentVertices every frame.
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
    void InitLines()
    {
        // Lines start with no points, and loop closes each outline back to its first vertex once
        // Update supplies positions.
        all_lines = new GameObject[num_poly];
        //Init LineRenderer
        for (int i = 0; i < num_poly; i++)
        {
            all_lines[i] = new GameObject();
            all_lines[i].AddComponent<LineRenderer>();

            LineRenderer lr_local = all_lines[i].GetComponent<LineRenderer>();
            lr_local.positionCount = 0;
            lr_local.SetWidth(lineWidth, lineWidth);
            lr_local.material = line_mat_pf;
            lr_local.loop = true;
        }
    }
    void Update()
    {
        // Keys form an else-if chain, so at most one of these actions runs per frame.
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            // Left and Right step through the rings with wraparound, for example Left from ring 0
            // goes to ring 7.
            m_selectedPoly--;
            if (m_selectedPoly < 0)
            {
                m_selectedPoly = num_poly - 1;
            }
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            m_selectedPoly++;
            if (m_selectedPoly > num_poly - 1)
            {
                m_selectedPoly = 0;
            }
        }
        else if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            // AdjustN caps a ring at 8 vertices.
            AdjustN(m_selectedPoly, true); // increase
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            // This guard is needed because AdjustN's decrease branch would build arrays of length
            // -1 for an empty ring.
            if (m_seqPolyN[m_selectedPoly] != 0)
            {
                AdjustN(m_selectedPoly, false); // decrease
            }
        }
        else if (Input.GetKeyDown(KeyCode.A))
        {
            // A and D step the ring's selected vertex with wraparound; on an empty ring A leaves
            // -1, which Update's halo code never indexes and AdjustN's clamp resets to 0 once a
            // vertex is added.
            if (!halo.activeSelf)
            {
                halo.SetActive(true);
            }
            m_selectedVertex[m_selectedPoly]--;
            if (m_selectedVertex[m_selectedPoly] < 0)
            {
                m_selectedVertex[m_selectedPoly] = m_seqPolyN[m_selectedPoly] - 1;
            }
        }
        else if (Input.GetKeyDown(KeyCode.D))
        {
            if (!halo.activeSelf)
            {
                halo.SetActive(true);
            }
            m_selectedVertex[m_selectedPoly]++;
            if (m_selectedVertex[m_selectedPoly] > m_seqPolyN[m_selectedPoly] - 1)
            {
                m_selectedVertex[m_selectedPoly] = 0;
            }
        }
        else if (Input.GetKeyDown(KeyCode.W))
        {
            // W and S scale gain up and down; Q raises the rate and E lowers it, because
            // AdjustRate's isLeft = true multiplies by 1.1.
            AdjustGain(m_selectedPoly, m_selectedVertex[m_selectedPoly], true);
        }
        else if (Input.GetKeyDown(KeyCode.S))
        {
            AdjustGain(m_selectedPoly, m_selectedVertex[m_selectedPoly], false);
        }
        else if (Input.GetKeyDown(KeyCode.Q))
        {
            AdjustRate(m_selectedPoly, m_selectedVertex[m_selectedPoly], true);
        }
        else if (Input.GetKeyDown(KeyCode.E))
        {
            AdjustRate(m_selectedPoly, m_selectedVertex[m_selectedPoly], false);
        }
        else if (Input.GetKeyDown(KeyCode.L))
        {
            // L and M do the same as the toggleLines and toggleMode buttons.
            linesOn = !linesOn;
        }
        else if (Input.GetKeyDown(KeyCode.M))
        {
            helixMode = !helixMode;
        }
        else if (Input.GetKeyDown(KeyCode.Comma))
        {
            // Comma and period step the bpm by one through the feedbackUI_bpm component.
            changeBPM(false);
        }
        else if (Input.GetKeyDown(KeyCode.Period))
        {
            changeBPM(true);
        }
        else if(Input.GetKeyDown(KeyCode.Space))
        {
            // Both branches send the new flag before broadcasting togglePlayback, so the ChucK
            // side sees the updated state.
            if (playbackActive == 1)
            {
                playbackActive = 0;
                GetComponent<ChuckSubInstance>().SetInt("_playbackActive", playbackActive);
                GetComponent<ChuckSubInstance>().BroadcastEvent("togglePlayback");
            }
            else if (playbackActive == 0)
            {
                playbackActive = 1;
                GetComponent<ChuckSubInstance>().SetInt("_playbackActive", playbackActive);
                GetComponent<ChuckSubInstance>().BroadcastEvent("togglePlayback");
            }
        }

        // Runs every frame, so ChucK's _bpm always follows the UI value, whatever else wrote it.
        updateBPM();

        // A fresh array each frame, holding the vertex ChucK reports as current for each ring.
        currentVertices = new int[num_poly];
        currentVertices[0] = m_ckCurrentVertex0.GetCurrentValue();
        currentVertices[1] = m_ckCurrentVertex1.GetCurrentValue();
        currentVertices[2] = m_ckCurrentVertex2.GetCurrentValue();
        currentVertices[3] = m_ckCurrentVertex3.GetCurrentValue();
        currentVertices[4] = m_ckCurrentVertex4.GetCurrentValue();
        currentVertices[5] = m_ckCurrentVertex5.GetCurrentValue();
        currentVertices[6] = m_ckCurrentVertex6.GetCurrentValue();
        currentVertices[7] = m_ckCurrentVertex7.GetCurrentValue();



        for (int i = 0; i < num_poly; i++)
        {

            // For an empty ring, angle becomes infinite, but the inner loop never runs and the
            // line is cleared below.
            Vector3[] linePositions = new Vector3[m_seqPolyN[i]];
            float angle = Mathf.PI * 2 / m_seqPolyN[i];
            for (int j = 0; j < m_seqPolyN[i]; j++)
            {
                if (helixMode == true)
                {
                    // In helix mode the spacing itself scales with position * N / 4; for N = 4 at
                    // position 2 the angle is -j·π, so the vertices alternate between 0 and π, and
                    // at position 0 they all collapse onto angle 0.
                    linePositions[j] = new Vector3((r + spread * i) * Mathf.Cos(j * angle * -1 * m_ckCurrentPosition.GetCurrentValue() * m_seqPolyN[i] * 0.25f), // x
                        h + 0.0f, // y
                        (r + spread * i) * Mathf.Sin(j * angle * -1 * m_ckCurrentPosition.GetCurrentValue() * m_seqPolyN[i] * 0.25f)); // z
                    m_polygons[i][j].transform.position = linePositions[j];
                }
                else
                {
                    // In normal mode the ring turns rigidly by angle * position * N / 4, which is
                    // one vertex step per beat for N = 4 and a full 2π turn over the 0–4 bar.
                    linePositions[j] = new Vector3((r + spread * i) * Mathf.Cos(j * angle * -1 - angle * (m_ckCurrentPosition.GetCurrentValue() * m_seqPolyN[i] * 0.25f)), // x
                        h + 0.0f, // y
                        (r + spread * i) * Mathf.Sin(j * angle * -1 - angle * (m_ckCurrentPosition.GetCurrentValue() * m_seqPolyN[i] * 0.25f))); // z
                    m_polygons[i][j].transform.position = linePositions[j];
                }

                // Colour is re-evaluated every frame against the same synced position used for
                // placement.
                FlashVertex(i, j, m_ckCurrentPosition.GetCurrentValue());
            }
            LineRenderer lineRenderer = all_lines[i].GetComponent<LineRenderer>();
            // Outlines are drawn only for rings with three or more vertices; the line width
            // follows vertex 0's gain.
            if (linesOn == true && m_seqPolyN[i] > 2)
            {
                lineRenderer.material = line_mat_pf;

                lineRenderer.positionCount = m_seqPolyN[i];
                lineRenderer.SetWidth(m_seqGain[i][0], m_seqGain[i][0]);

                lineRenderer.SetPositions(linePositions);
                lineRenderer.loop = true;
            }
            else
            {
                lineRenderer.positionCount = 0;
            }
        }
        if (m_seqPolyN[m_selectedPoly] < 1) //If there's no vertex, halo appears at origin depending on poly size
        {
            halo.SetActive(true);
            halo.transform.position = new Vector3(0, 0, 0);
            // Scale grows with the ring index: ring 2 with the defaults gives (10 + 10) * 0.5 = 10
            // on x and z.
            halo.transform.localScale = new Vector3((spread * m_selectedPoly + r) * 0.5f, 1f, (spread * m_selectedPoly + r) * 0.5f);
            var halo_ps_main = halo_ps.main;
            halo_ps_main.startSize = 0.5f;
            halo_ps_main.startLifetime = 1f;
            var halo_ps_trail = halo_ps.trails;
            Gradient grad = new Gradient();
            // The trail at the origin uses half alpha; the selected-vertex branch below uses full
            // alpha and a shorter lifetime.
            grad.SetKeys(new GradientColorKey[] { new GradientColorKey(new Color(1, 0.5646763f, 0, 0.5f), 0.0f) }, new GradientAlphaKey[] { new GradientAlphaKey(0.5f, 0.0f) });
            halo_ps_trail.colorOverLifetime = grad;
        }
        else //Else, halo is on selected vertex
        {
            halo.SetActive(true);
            // Indexing is valid because the A/D wraparound and AdjustN's clamp keep the selection
            // within 0..N-1 whenever N is at least 1.
            Transform xform = m_polygons[m_selectedPoly][m_selectedVertex[m_selectedPoly]].transform;
            halo.transform.position = xform.position;
            halo.transform.localScale = new Vector3(1f, 1f, 1f);
            var halo_ps_main = halo_ps.main;
            halo_ps_main.startSize = 0.5f;
            halo_ps_main.startLifetime = 0.75f;
            var halo_ps_trail = halo_ps.trails;
            Gradient grad = new Gradient();
            grad.SetKeys(new GradientColorKey[] { new GradientColorKey(new Color(1, 0.5646763f, 0, 1), 0.0f) }, new GradientAlphaKey[] { new GradientAlphaKey(1, 0.0f) });
            halo_ps_trail.colorOverLifetime = grad;

        }
        // Edits set these alphas to 1, and this fade at one unit per second hides the feedback
        // after about a second.
        if (PCanvas.alpha > 0)
        {
            PCanvas.alpha -= Time.deltaTime * 1; //Fade out polygon feedback
        }
        if (VCanvas.alpha > 0)
        {
            VCanvas.alpha -= Time.deltaTime * 1; //Fade out vertex feedback
        }
    }

    /// <summary>
    /// Grows or shrinks one ring by a vertex: it tells ChucK the new count, resizes the parallel
    /// parameter arrays (appending defaults or dropping the last vertex) and rebuilds that ring's
    /// vertex objects.
    /// </summary>
    void AdjustN(int which, bool increase)
    {
        if (increase)
        {
            // At the cap it returns before touching ChucK or the arrays, so pressing Up on a full
            // ring changes nothing.
            if (m_seqPolyN[which] == 8)
            {
                m_seqPolyN[which] = 8;
                return;
            }
            else
            {
                m_seqPolyN[which]++;
            }
        }
        else
        {
            if (m_seqPolyN[which] == 0)
            {
                m_seqPolyN[which] = 0;
            }
            else
            {
                m_seqPolyN[which]--;
            }
        }
        // Clamp keeps the selection inside the new range; shrinking from 5 to 4 vertices with
        // vertex 4 selected moves the selection to 3.
        m_selectedVertex[which] = Mathf.Clamp(m_selectedVertex[which], 0, Mathf.Max(m_seqPolyN[which] - 1, 0));
        // Globals go out before BroadcastEvent so the changeN handler reads the new ring and
        // count.
        GetComponent<ChuckSubInstance>().SetInt("_whichPoly", which);

        GetComponent<ChuckSubInstance>().SetInt("_N", m_seqPolyN[which]);

        GetComponent<ChuckSubInstance>().BroadcastEvent("changeN");

        // create new sequence arrays
        int[] newSeqPitch;
        float[] newSeqRate;
        float[] newSeqGain;
        if (increase)
        {
            // The copy loop uses the rate array's length, which holds because the three arrays are
            // always resized together.
            newSeqPitch = new int[m_seqPitch[which].Length + 1];
            newSeqRate = new float[m_seqRate[which].Length + 1];
            newSeqGain = new float[m_seqGain[which].Length + 1];
            for (int i = 0; i < m_seqRate[which].Length; i++)
            {
                newSeqPitch[i] = m_seqPitch[which][i];
                newSeqRate[i] = m_seqRate[which][i];
                newSeqGain[i] = m_seqGain[which][i];
            }
            newSeqPitch[newSeqPitch.Length - 1] = 60;
            newSeqRate[newSeqRate.Length - 1] = 1.0f;
            newSeqGain[newSeqGain.Length - 1] = 0.1f;
        }
        else
        {
            newSeqPitch = new int[m_seqPitch[which].Length - 1];
            newSeqRate = new float[m_seqRate[which].Length - 1];
            newSeqGain = new float[m_seqGain[which].Length - 1];
            // Copying only Length - 1 entries drops the last vertex's parameters.
            for (int i = 0; i < m_seqRate[which].Length - 1; i++)
            {
                newSeqPitch[i] = m_seqPitch[which][i];
                newSeqRate[i] = m_seqRate[which][i];
                newSeqGain[i] = m_seqGain[which][i];
            }
        }
        m_seqPitch[which] = newSeqPitch;
        m_seqRate[which] = newSeqRate;
        m_seqGain[which] = newSeqGain;

        // remove this poly's old vertex geometry
        foreach (GameObject v in m_polygons[which])
        {
            Destroy(v);
        }

        // re-position all other vertices
        m_polygons[which] = new GameObject[m_seqPolyN[which]];
        // New vertices are placed at zero phase; the next Update moves them to the synced position
        // and sets their colour.
        for (int j = 0; j < m_seqPolyN[which]; j++)
        {
            float angle = Mathf.PI * 2 / m_seqPolyN[which];
            GameObject vertex = Instantiate(the_vertexPrefab,
                new Vector3((r + spread * which) * Mathf.Cos(j * angle * -1), // x
                                h + 0.0f, // y 
                                (r + spread * which) * Mathf.Sin(j * angle * -1)), // z
                                Quaternion.Euler(0, 180, 0));
            vertex.transform.localScale = new Vector3(sizeScale * m_seqGain[which][j], sizeScale * m_seqGain[which][j], sizeScale * m_seqGain[which][j]);

            m_polygons[which][j] = vertex;
        }
        // Shows the polygon feedback at full opacity, and Update then fades it out.
        PCanvas.alpha = 1; //Fade in
        PText.text = "Polygon #" + which + " size changed to: " + m_seqPolyN[which];
    }

    /// <summary>
    /// Steps one vertex's pitch by one, clamped to 36–96 (false raises it), then sends pitch and
    /// gain to ChucK and broadcasts editVertex.
    /// </summary>
    void AdjustPitch(int whichP, int whichV, bool isLeft)
    {
        if (isLeft == false)
        {
            m_seqPitch[whichP][whichV]++;
            if (m_seqPitch[whichP][whichV] > 96)
            {
                m_seqPitch[whichP][whichV] = 96;
            }
        }
        else
        {
            m_seqPitch[whichP][whichV]--;
            if (m_seqPitch[whichP][whichV] < 36)
            {
                m_seqPitch[whichP][whichV] = 36;
            }
        }
        VCanvas.alpha = 1; //Fade in
        VText.text = "Vertex #" + whichV + " of Polygon # " + whichP + " was edited:\n Pitch: " + m_seqPitch[whichP][whichV];
        GetComponent<ChuckSubInstance>().SetInt("_whichPoly", whichP);
        GetComponent<ChuckSubInstance>().SetInt("_whichV", whichV);
        GetComponent<ChuckSubInstance>().SetInt("_editPitch", m_seqPitch[whichP][whichV]);
        GetComponent<ChuckSubInstance>().SetFloat("_editGain", m_seqGain[whichP][whichV]);

        GetComponent<ChuckSubInstance>().BroadcastEvent("editVertex");
    }

    void AdjustRate(int whichP, int whichV, bool isLeft)
    {
        // An empty ring has no vertex for whichV to index, so the edit is skipped.
        if (m_seqPolyN[whichP] == 0)
        {
            return;
        }
        if (isLeft == false)
        {
            // Rate moves in 10% multiplicative steps within 0.5–2: from 1.0, the 8th raise gives
            // 2.14 and is clamped to 2, and the 7th lowering gives 0.478 and is clamped to 0.5.
            m_seqRate[whichP][whichV] *= 0.90f;
            if (m_seqRate[whichP][whichV] < 0.5f)
            {
                m_seqRate[whichP][whichV] = 0.50f;
            }
        }
        else
        {
            m_seqRate[whichP][whichV] *= 1.1f;
            if (m_seqRate[whichP][whichV] > 2.0f)
            {
                m_seqRate[whichP][whichV] = 2.0f;
            }
        }
        VCanvas.alpha = 1; //Fade in
        VText.text = "Vertex #" + whichV + " of Polygon # " + whichP + " was edited:\n Rate: " + m_seqRate[whichP][whichV];
        GetComponent<ChuckSubInstance>().SetInt("_whichPoly", whichP);
        GetComponent<ChuckSubInstance>().SetInt("_whichV", whichV);
        // Gain is sent along with rate so the editVertex handler receives both values for the
        // vertex.
        GetComponent<ChuckSubInstance>().SetFloat("_editRate", m_seqRate[whichP][whichV]);
        GetComponent<ChuckSubInstance>().SetFloat("_editGain", m_seqGain[whichP][whichV]);
        GetComponent<ChuckSubInstance>().BroadcastEvent("editVertex");

    }

    /// <summary>
    /// Scales one vertex's gain by 1.1 up or 0.9 down, capped at 1; from 0.1 it takes 25 raises to
    /// reach the cap (1.1^25 ≈ 10.8).
    /// </summary>
    void AdjustGain(int whichP, int whichV, bool isUp)
    {
        if (m_seqPolyN[whichP] == 0)
        {
            return;
        }
        if (isUp == true)
        {
            m_seqGain[whichP][whichV] *= 1.1f;
            if (m_seqGain[whichP][whichV] > 1.0f)
            {
                m_seqGain[whichP][whichV] = 1.0f;
            }
        }
        else
        {
            m_seqGain[whichP][whichV] *= 0.9f;
            if (m_seqGain[whichP][whichV] < 0.0f)
            {
                m_seqGain[whichP][whichV] = 0.0f;
            }
        }
        // Vertex size tracks gain immediately, for example gain 0.11 gives scale 2.2.
        m_polygons[whichP][whichV].transform.localScale = new Vector3(sizeScale * m_seqGain[whichP][whichV], sizeScale * m_seqGain[whichP][whichV], sizeScale * m_seqGain[whichP][whichV]);
        VCanvas.alpha = 1; //Fade in
        VText.text = "Vertex #" + whichV + " of Polygon # " + whichP + " was edited:\n Gain: " + m_seqGain[whichP][whichV];
        GetComponent<ChuckSubInstance>().SetInt("_whichPoly", whichP);
        GetComponent<ChuckSubInstance>().SetInt("_whichV", whichV);
        GetComponent<ChuckSubInstance>().SetFloat("_editRate", m_seqRate[whichP][whichV]);
        GetComponent<ChuckSubInstance>().SetFloat("_editGain", m_seqGain[whichP][whichV]);
        GetComponent<ChuckSubInstance>().BroadcastEvent("editVertex");
    }

    /// <summary>
    /// Lights vertex whichV when 4·whichV equals round(N·pos), with pos in beats 0–4; for N = 4,
    /// vertex 1 lights for pos from about 0.875 to 1.125.
    /// </summary>
    void FlashVertex(int whichP, int whichV, float pos)
    {
        Renderer rend = m_polygons[whichP][whichV].GetComponent<Renderer>();
        if (4 * whichV == Mathf.Round(m_seqPolyN[whichP] * pos))
        {
            rend.material.color = flash_color * intensity;
        }
        else
        {
            // The unlit colour is plain base_color, without the intensity factor used when lit.
            rend.material.color = base_color;
        }
    }

    /// <summary>
    /// Coroutine that blends a vertex's colour from start toward end over about one second, writing
    /// one step per frame.
    /// </summary>
    IEnumerator LerpFlashColor(GameObject vertex, Color start, Color end)
    {
        Renderer rend = vertex.GetComponent<Renderer>();
        float t = 0f;
        while (t < 1)
        {
            rend.material.color = Color.Lerp(start, end, t);
            t += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Lights only currentVertex in one ring; it also writes the shared intensity field (6, then
    /// 5), which later colours computed from intensity will use.
    /// </summary>
    void flashCurrentV(int whichP, int currentVertex)
    {
        for (int i = 0; i < m_seqPolyN[whichP]; i++)
        {

            if (i == currentVertex)
            {
                Renderer rend = m_polygons[whichP][currentVertex].GetComponent<Renderer>();
                intensity = 6;
                rend.material.color = flash_color * intensity;
            }
            else
            {
                Renderer rend = m_polygons[whichP][i].GetComponent<Renderer>();
                intensity = 5;
                rend.material.color = base_color * intensity;
            }
        }
    }

    /// <summary>
    /// Parents the halo to a vertex; Update still sets the halo's world position every frame.
    /// </summary>
    public void moveHalo(int whichP, int whichV)
    {
        halo.SetActive(true);
        Transform xform = m_polygons[whichP][whichV].transform;
        halo.transform.SetParent(xform);
    }

    /// <summary>
    /// Reads the bpm from the feedbackUI_bpm component on bpmTextObj and forwards it to ChucK.
    /// </summary>
    void updateBPM()
    {
        float thisbpm = bpmTextObj.GetComponent<feedbackUI_bpm>().the_bpm;
        GetComponent<ChuckSubInstance>().SetFloat("_bpm", thisbpm);
    }

    /// <summary>
    /// Steps the UI's bpm by one and sends it at once; the next updateBPM sends the same value
    /// again.
    /// </summary>
    void changeBPM(bool increase) 
    {
        feedbackUI_bpm bpmUI = bpmTextObj.GetComponent<feedbackUI_bpm>();
        if(increase)
        {
            bpmUI.the_bpm += 1;
        }
        else
        {
            bpmUI.the_bpm -= 1;
        }
        GetComponent<ChuckSubInstance>().SetFloat("_bpm", bpmUI.the_bpm);
    }

    //ToggleButtons

    public void toggleLines()
    {
        linesOn = !linesOn;
    }

    /// <summary>
    /// Button counterpart of the M key, switching between helix placement and rigid rotation.
    /// </summary>
    public void toggleMode()
    {
        helixMode = !helixMode;
    }

    //Declare Syncs
    ChuckFloatSyncer m_ckCurrentPosition;
    /// <summary>
    /// One syncer per ring, read in Update into currentVertices; the count must match num_poly.
    /// </summary>
    ChuckIntSyncer m_ckCurrentVertex0;
    ChuckIntSyncer m_ckCurrentVertex1;
    ChuckIntSyncer m_ckCurrentVertex2;
    ChuckIntSyncer m_ckCurrentVertex3;
    ChuckIntSyncer m_ckCurrentVertex4;
    ChuckIntSyncer m_ckCurrentVertex5;
    ChuckIntSyncer m_ckCurrentVertex6;
    ChuckIntSyncer m_ckCurrentVertex7;

    // Pitch, Rate, Gain (m_seqPitch)
    int[][] m_seqPitch;
    /// <summary>
    /// Rate and gain run parallel to pitch, as [ring][vertex], with inner lengths equal to
    /// m_seqPolyN for that ring.
    /// </summary>
    float[][] m_seqRate;
    float[][] m_seqGain;
    /// <summary>
    /// Vertex count per ring, from 0 to 8.
    /// </summary>
    int[] m_seqPolyN; //poly 1, poly 2, etc
    /// <summary>
    /// Selected vertex per ring, kept in 0..N-1 except for -1 on an empty ring after A.
    /// </summary>
    int[] m_selectedVertex;
    /// <summary>
    /// Rebuilt every frame from the ChucK syncers.
    /// </summary>
    int[] currentVertices;


    int m_selectedPoly; //What polygon/beat pattern you’re currently editing
}
