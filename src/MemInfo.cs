using System;
using UnityEngine;
using UnityEngine.Profiling;

/// <summary>
/// Debug overlay drawing memory meters from right to left plus an FPS readout.
/// </summary>
public class MemInfo : MonoBehaviour
{
    // Response of all 4 graphs.
    private struct MeterBox
    {
        public Rect textBox;
        public Rect indicatorBox;
    }

    // Memory limits total (this lead to allocation crash):
    // 2013-08-22 HTC One 143360
    // 2014-01-21 Motorola Droid Razr
    // 2014-01-12 Asus Google Nexus 7
    private const int    _limitTextures = 143360;
    private const int    _limitSound = 8 * 1024;
    private const int    _limitHeap = 32 * 1024;
    /// <summary>
    /// All limits are in kilobytes, matching values divided by 1024 before drawing.
    /// </summary>
    private const int    _limitUsed = 256 * 1024 + 10 * 1024; // 10MB is reserved for OS operations (Nvidia driver, etc). Otherwise, PP crashes, independed on free RAM
    
    // Number of meters.
    private const int    _metersCount = 8;
    
    // Height of line of text in the font to be used; font is FIXED!
    private const int    _fontLinesInScreenHeight = 40; // DO not change, because this is used as 20px font for iPad.

    // Margins and paddings in chars (related to character height) for text.
    private const int    _textBoxWidthChars = 7;
    private const int    _textBoxHeightMargin = 4; // In pixels, non dependent, font line spacing adjustment. Used for iPad as 8px.
    
    // Margins and paddings in chars on landscape screen sides (related to character height).
    private const int    _widthMarginChars = 2;
    private const int    _indicatorWidthChars = 1;
    
    private int _xRes;
    private int _yRes;
    private Texture2D _guiTex;
    private Texture2D _guiTexRed;
    private Texture2D _guiTexGreen;
    private GUIStyle  _guiStyle   = new GUIStyle();
    private GUIStyle  _guiStyleRed   = new GUIStyle();
    private GUIStyle  _guiStyleGreen   = new GUIStyle();
    
    private float _timeToRefresh = 0.0f;
    private const float _refreshIntervalSec = 0.5f;
    
    private MeterBox[]    _meters  = new MeterBox[_metersCount];
    private int _totalMeterWidth;
    
    private int _memSnd = 0;
    private int _memTex = 0;
    private int _memHeap = -1;
    private int _memGC = -1;
    private int _memTotal = -1;
    private int _memFree = -1;


    public void Start()
    {
        DontDestroyOnLoad(gameObject);
        _guiTex = new Texture2D(1, 1);
        _guiTexRed = new Texture2D(1, 1);
        _guiTexGreen = new Texture2D(1, 1);
        // Screen resolution.
        _xRes = Screen.width;
        _yRes = Screen.height;
        
        // Integer division happens before the float conversion, so the fractional part is lost; on
        // a 768-pixel-high screen this is 19.
        float scale = _yRes / _fontLinesInScreenHeight;
        
        _guiTex.SetPixel(0, 0, Color.black);
        _guiTex.Apply();
        _guiTexRed.SetPixel(0, 0, Color.red);
        _guiTexRed.Apply();
        _guiTexGreen.SetPixel(0, 0, Color.green);
        _guiTexGreen.Apply();
        _guiStyleRed.normal.background = _guiTexRed;
        _guiStyleGreen.normal.background = _guiTexGreen;
        _guiStyle.normal.background = _guiTex;
        _guiStyle.normal.textColor = Color.white;
        _guiStyle.font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
        _guiStyle.fontSize = _yRes / _fontLinesInScreenHeight;
        _guiStyle.alignment = TextAnchor.MiddleCenter;
        
        // Calculate textBox height and width;
        float fFontDimension = (float)_guiStyle.fontSize;
        float textBoxWidth = fFontDimension * (float)_textBoxWidthChars;
        float textBoxHeight = (float)(_guiStyle.fontSize + _textBoxHeightMargin);
        
        // Calculate indicatorBox width;
        float indicatorBoxWidth = fFontDimension * _indicatorWidthChars;
        
        // Calculate meter total width;
        _totalMeterWidth = (int)(textBoxWidth + indicatorBoxWidth + 2.0f * fFontDimension);
        
        // Setup meters
        for(int i = 0; i < _metersCount; ++i)
        {
            // Setup text boxes
            _meters[i].textBox.xMin = _xRes - scale - textBoxWidth - _totalMeterWidth * i;
            _meters[i].textBox.yMin = _yRes - scale - textBoxHeight;
            _meters[i].textBox.xMax = _meters[i].textBox.xMin + textBoxWidth;
            _meters[i].textBox.yMax = _meters[i].textBox.yMin + textBoxHeight;
            
            // Setup indicator boxes
            _meters[i].indicatorBox.xMin = _meters[i].textBox.xMin - indicatorBoxWidth;
            _meters[i].indicatorBox.yMin = _meters[i].textBox.yMin;
            _meters[i].indicatorBox.xMax = _meters[i].textBox.xMin;
            _meters[i].indicatorBox.yMax = _meters[i].textBox.yMax;
        }
    }

    public void OnGUI()
    {
        // Walking every loaded texture and clip is costly, so totals refresh only every half
        // second of real time while drawing runs every GUI event.
        if(Singleton.TimeMachine.totalTimeReal > _timeToRefresh)
        {
            _timeToRefresh = Singleton.TimeMachine.totalTimeReal + _refreshIntervalSec;

            // Calculate tex memory
            _memTex = 0;
            Texture[] allTexInstances = Resources.FindObjectsOfTypeAll(typeof(Texture)) as Texture[];
            foreach(Texture instance in allTexInstances)
            {
                _memTex += Profiler.GetRuntimeMemorySize(instance);
            }

            // Calculate snd memory
            _memSnd = 0;
            AudioClip[] allSndInstances = Resources.FindObjectsOfTypeAll(typeof(AudioClip)) as AudioClip[];
            foreach(AudioClip instance in allSndInstances)
            {
                _memSnd += Profiler.GetRuntimeMemorySize(instance);
            }
            
            // Calculate GC memory
            _memHeap = GetMemoryHeap();
            _memGC = GetMemoryGC();
            
            // Calculate total memory
            _memTotal = GetMemoryTotal();
            
            // Calculate free memory
            _memFree = GetMemoryFree();
        }
        
        // Draw meters
        int i = 0;
        // Negative values mean unavailable; the total and free getters always return -1, so their
        // meters are never drawn.
        if(_memFree >= 0)  { DrawMeter(i++, "Free:", _memFree/1024, 0); }
        if(_memTotal >= 0) { DrawMeter(i++, "Sum:", _memTotal/1024, _limitUsed); }
        // Shows profiler heap and managed GC memory added together as one figure.
        if(_memGC >= 0 && _memHeap >= 0) { DrawMeter(i++, "Heap:", (_memHeap + _memGC)/1024, _limitHeap); }
        DrawMeter(i++, "Tex:", _memTex/1024, _limitTextures);
        DrawMeter(i++, "Snd:", _memSnd/1024, _limitSound);
        
        // Draw FPS at last. This should be done last because it uses desctructive shortcut.
        DrawFPS();
    }

    private void DrawMeter(int indexFromRight, string prefix, int memUsed, int memLimit)
    {
        GUI.Box(_meters[indexFromRight].textBox, prefix + " " + memUsed.ToString(), _guiStyle);
        
        // A limit of zero or less draws text only, with no green or red indicator.
        if(0 < memLimit)
        {
            GUI.Box(_meters[indexFromRight].indicatorBox, string.Empty, (memUsed < memLimit ? _guiStyleGreen : _guiStyleRed));
        }
    }

    private float deltaTime = 0.0f;
    private float fps = 0.0f;
    void Update()
    {
        // Halving after adding each frame gives an exponential average weighted half toward the
        // latest frame.
        deltaTime += 
            Singleton.TimeMachine.deltaTimeReal;
        deltaTime /= 2.0f;
        // A frame with zero real delta right after startup leaves deltaTime at zero and makes fps
        // infinite.
        fps = 1.0f / deltaTime;
    }

    void DrawFPS()
    {
        string text = string.Format("{0:F2} FPS", fps);

        if(fps < 20)
        {
            GUI.color = Color.red;
        }
        else if(fps < 40)
        {
            GUI.color = Color.yellow;
        }
        else
        {
            GUI.color = Color.green;
        }

        GUI.Label(new Rect(30, 10, 100, 100), text);
        // Restores the global GUI color so later GUI drawing is not tinted.
        GUI.color = Color.white;
    }

    private static int GetMemoryHeap()
    {
        // The cast to int wraps for values past about 2 GB.
        return (int)Profiler.usedHeapSize;
    }

    private static int GetMemoryGC()
    {
        return (int)GC.GetTotalMemory(false);
    }

    private static int GetMemoryTotal()
    {
        return -1;
    }

    private static int GetMemoryFree()
    {
        return -1;
    }
}
