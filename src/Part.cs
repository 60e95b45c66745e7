/*
 * Base MonoBehaviour for interactive scene objects. It carries a Type, seat and entry hooks that
 * accept everything unless a subclass overrides them, and touch and seat-engaged events that other
 * code subscribes to through the register and release methods. Each loadData overload sets name,
 * layer and transform, then calls _onLoad for subclass data, and then _init, which assigns the
 * LightSprite material and calls _onInit. The BaseData and binary save paths each call _onSave the
 * same way. The binary layout written by saveData differs from BaseData.save, so one cannot read
 * the other.
 */
using UnityEngine;
using System.IO;

/***********************************************************************
 * Part is base class of all interractive object
 * base on 8 type: 
 ***********************************************************************/
public class Part : MonoBehaviour
{
    public delegate void onTouchDownDelegate(Part part, Vector3 touchPos);
    public delegate void onTouchUpDelegate(Part part, Vector3 touchPos);
    public delegate void onTouchDragDelegate(Part part, Vector3 touchPos);
    public delegate void onSeatEngagedDelegate(Part target); 

    /// <summary>
    /// [base type] 100 ~ 99999
    /// GATE        [-10]
    /// GATEWAY     [-1]
    /// CHARACTER   [1]
    /// ROAD        [1000]
    /// STARIR      [2000]
    /// DOOR        [3000]
    /// PLACE       [4000]
    /// BACKGROUND  [10000]
    /// GOODS       [20000]
    ///
    /// [detail type] 3331
    /// TYPE        3,3,31
    ///              1 + 2
    ///             /     \
    ///          3 type   4 type
    ///            |        .
    ///          31 id      .
    ///            |        .
    /// </summary>
    public enum Type
    {
        GATE = -10,
        GATEWAY = -1,
        CHARACTER = 1,
        ROAD = 1000,
        STAIR = 2000,
        DOOR = 3000,
        PLACE = 4000,
        GOODS = 20000,
        BACKGROUND = 10000
    }

    public int partId;
    public string partName;

    /// <summary>
    /// Read through type by PartLibrary to file each loaded prefab into its per-type dictionary.
    /// </summary>
    protected Type m_type;

    /// <summary>
    /// Auto-property by default; Npc overrides it to expose its NpcData.
    /// </summary>
    public virtual object tempData
    {
        get;
        set;
    }

    public System.Type tempDataType
    {
        // Null whenever no data is attached.
        get { return tempData == null ? null : tempData.GetType(); }
    }

    /// <summary>
    /// Reserves nothing by default and gives the part's own position; Npc jumps to the returned
    /// point before calling enter.
    /// </summary>
    public virtual Vector3 bookSeat(Character character)
    {
        return transform.position;
    }

    public virtual void cancelBookSeat(Character character)
    {
    }

    /// <summary>
    /// Defaults to true, so any part that does not override it always passes
    /// Npc._filtrateEnabledAct.
    /// </summary>
    public virtual bool haveEmptySeat
    {
        get { return true; }
    }

    public virtual bool onUsed
    {
        get { return false; }
    }

    /// <summary>
    /// Accepts every character by default; Npc cancels its seat booking when an override returns
    /// false.
    /// </summary>
    public virtual bool enter(Character character, int animType, bool skipAnim = false)
    {
        return true;
    }

    public virtual void leave(Character character)
    {
    }

    public virtual bool permission(Character character)
    {
        return true;
    }

    public virtual bool isPublic
    {
        get { return true; }
    }

    public Type type
    {
        get { return m_type; }
    }

    /// <summary>
    /// Private so that only the register and release methods can change the subscriber lists; the
    /// onMouse callbacks invoke them.
    /// </summary>
    private event onTouchDownDelegate _onTouchDownEvent;
    private event onTouchUpDelegate _onTouchUpEvent;
    private event onTouchDragDelegate _onTouchDragEvent;

    /// <summary>
    /// Protected so that subclasses can raise it themselves.
    /// </summary>
    protected event onSeatEngagedDelegate _onSeatEngagedEvent; 

    void Start()
    {
    }

    /// <summary>
    /// Calls by GameManager 
    /// </summary>
    public virtual void update(float deltaTime)
    {
    }

    /// <summary>
    /// init renderer
    /// init derive part data
    /// </summary>
    private void _init()
    {
        SpriteRenderer t_renderer = transform.GetComponent<SpriteRenderer>();
        if (t_renderer != null)
        {
            t_renderer.material = Resources.Load<Material>("LightSprite");
        }

        _onInit();
    }

    //-------------------------------------------
     //member functions
    //-------------------------------------------
    public void registerTouchEventDown(onTouchDownDelegate touchDown)
    {
        _onTouchDownEvent += touchDown;
    }
    public void registerTouchEventUp(onTouchUpDelegate touchUp)
    {
        _onTouchUpEvent += touchUp;
    }
    public void registerTouchEventDrag(onTouchDragDelegate touchDrag)
    {
        _onTouchDragEvent += touchDrag;
    }
    public void releaseTouchEventDown(onTouchDownDelegate touchDown)
    {
        _onTouchDownEvent -= touchDown;
    }
    public void releaseTouchEventUp(onTouchUpDelegate touchUp)
    {
        _onTouchUpEvent -= touchUp;
    }
    public void releaseTouchEventDrag(onTouchDragDelegate touchDrag)
    {
        _onTouchDragEvent -= touchDrag;
    }

    public void registerSeatEngagedEvent(onSeatEngagedDelegate del)
    {
        _onSeatEngagedEvent += del;
    }
    public void releaseSeatEngagedEvent(onSeatEngagedDelegate del)
    {
        _onSeatEngagedEvent -= del;
    }

    protected virtual void _onInit()
    {
    }

    public virtual bool apply()
    {
        return true;
    }

    /// <summary>
    /// The distance is in the XY plane only: (0,0,5) to (3,4,-2) gives 5. An inactive or disabled
    /// target gives -1, a value no real distance can take.
    /// </summary>
    public float getDistance(Part target)
    {
        if (!target.isActiveAndEnabled)
        {
            return -1;
        }
        Vector2 v2_a = transform.position;
        Vector2 v2_b = target.transform.position;
        return (v2_b - v2_a).magnitude;
    }

    public virtual void onActionStart(Action act, Character user)
    {
    }

    public virtual void onActionStop(Action act, Character user)
    {
    }


    
    //-------------------------------------------
    //callback functions
    //-------------------------------------------
    public void onMouseDown(Vector3 pos)
    {
        // The null check skips the call when nothing is subscribed.
        if (_onTouchDownEvent != null)
        {
            _onTouchDownEvent(this, pos);
        }
    }
    public void onMouseUp(Vector3 pos)
    {
        if (_onTouchUpEvent != null)
        {
            _onTouchUpEvent(this, pos);
        }
    }
    public void onMouseDrag(Vector3 pos)
    {
        if (_onTouchDragEvent != null)
        {
            _onTouchDragEvent(this, pos);
        }
    }

    //-------------------------------------------
    public void loadData(BaseData bd)
    {
        name = bd.objName;
        gameObject.layer = bd.layer;
        Transform t = transform;
        t.position = bd.position;
        t.rotation = bd.rotation;
        t.localScale = bd.scale;

        _onLoad(bd);

        _init();
    }
    /// <summary>
    /// Starts at the name, while saveData(BinaryWriter) writes partId first, so the caller must
    /// read the id before calling. Rotation is read as w, x, y, z, matching saveData.
    /// </summary>
    public void loadData(BinaryReader br)
    {
        name = br.ReadString();
        gameObject.layer = br.ReadInt32();

        Vector3 pos = new Vector3();
        Vector3 scale = new Vector3();
        Quaternion rota = new Quaternion();
        Transform t = transform;

        pos.x = br.ReadSingle();
        pos.y = br.ReadSingle();
        pos.z = br.ReadSingle();
        scale.x = br.ReadSingle();
        scale.y = br.ReadSingle();
        scale.z = br.ReadSingle();
        rota.w = br.ReadSingle();
        rota.x = br.ReadSingle();
        rota.y = br.ReadSingle();
        rota.z = br.ReadSingle();
        t.position = pos;
        t.rotation = rota;
        t.localScale = scale;

        _onLoad(br);

        _init();
    }
    /// <summary>
    /// bd.tag is not written. Because bd is passed by ref, an _onSave override can put a different
    /// BaseData object in the caller's variable.
    /// </summary>
    public void saveData(ref BaseData bd)
    {
        bd.partId = partId;
        bd.objName = name;
        bd.layer = gameObject.layer;
        Transform t = transform;
        bd.position = t.position;
        bd.rotation = t.rotation;
        bd.scale = t.localScale;
        _onSave(ref bd);
    }
    /// <summary>
    /// Layout: partId, name, layer, position xyz, scale xyz, rotation wxyz, then whatever _onSave
    /// adds.
    /// </summary>
    public void saveData(BinaryWriter bw)
    {
        bw.Write(partId);
        bw.Write(name);
        bw.Write(gameObject.layer);
        Vector3 pos = transform.position;
        bw.Write(pos.x);
        bw.Write(pos.y);
        bw.Write(pos.z);
        Vector3 scale = transform.localScale;
        bw.Write(scale.x);
        bw.Write(scale.y);
        bw.Write(scale.z);
        Quaternion qua = transform.rotation;
        bw.Write(qua.w);
        bw.Write(qua.x);
        bw.Write(qua.y);
        bw.Write(qua.z);

        _onSave(bw);
    }
    protected virtual void _onLoad(BinaryReader reader)
    {
    }
    protected virtual void _onSave(BinaryWriter writer)
    {
    }
    protected virtual void _onLoad(BaseData bd)
    {
    }
    protected virtual void _onSave(ref BaseData bd)
    {
    }

    /// <summary>
    /// Its binary layout adds tag after objName and orders rotation as x, y, z, w, so it does not
    /// match Part.saveData(BinaryWriter).
    /// </summary>
    public class BaseData
    {
        public int partId;
        public string objName;
        public int layer;
        public Vector3 position;
        public Vector3 scale;
        public Quaternion rotation;
        public string tag = string.Empty;

        public void load(BinaryReader br)
        {
            partId = br.ReadInt32();
            objName = br.ReadString();
            tag = br.ReadString();
            layer = br.ReadInt32();
            position.x = br.ReadSingle();
            position.y = br.ReadSingle();
            position.z = br.ReadSingle();
            scale.x = br.ReadSingle();
            scale.y = br.ReadSingle();
            scale.z = br.ReadSingle();
            rotation.x = br.ReadSingle();
            rotation.y = br.ReadSingle();
            rotation.z = br.ReadSingle();
            rotation.w = br.ReadSingle();
        }
        public void save(BinaryWriter bw)
        {
            bw.Write(partId);
            bw.Write(objName);
            bw.Write(tag);
            bw.Write(layer);
            bw.Write(position.x);
            bw.Write(position.y);
            bw.Write(position.z);
            bw.Write(scale.x);
            bw.Write(scale.y);
            bw.Write(scale.z);
            bw.Write(rotation.x);
            bw.Write(rotation.y);
            bw.Write(rotation.z);
            bw.Write(rotation.w);
        }
    }
}
