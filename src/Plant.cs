/*
 * Runs one launchable plant on a slingshot: it is dragged with the mouse, released to fly, and may
 * use a type-specific skill in flight. flied goes from 0 to 1 on release in OnMouseUp, then to 2
 * on touching Ground, Pig, SuperPig or Mood, after which Update schedules one DestroySelf. While
 * dragging, MoveWithMouse clamps the position, redraws both band lines and the predicted arc, and
 * moves a shared seat marker. DestroySelf removes the plant from GameManager's birds list and
 * calls Next. Update and the mouse handlers do nothing while Time.timeScale is 0.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]

public class Plant : MonoBehaviour
{
    public Transform middlePos;
    [HideInInspector]
    public Vector3 SlingshotMiddleVector;
    private Rigidbody2D rb;
    private CircleCollider2D collider2D;
    public GameObject seatGameObject;
    public string plantType;
    /// <summary>
    /// Being static, one marker is shared by every plant, so only one exists at a time; it is
    /// destroyed on launch and rebuilt on the next drag.
    /// </summary>
    private static GameObject seat; //使用静态运行，编辑器运行有BUG
    private bool isMove = false;
    public float maxDis = 1.2f; //设定最大距离
    public GameObject bullet;//用于发射的子弹类型
    public int flied = 0; // 为1（飞行）/ 为0(未飞行) / 为2（完成起飞）
    /// <summary>
    /// Tracks whether the left button is held; while it is held before launch, the camera stops
    /// following.
    /// </summary>
    private bool isClick = false; //用于判断是否已经点击.


    //以下是为了绘制线条而设置的变量
    public LineRenderer rightRenderer;
    public LineRenderer leftRenderer;
    public Transform rightPos;
    public Transform leftPos;

    //破裂预制体
    public GameObject boomPrefab;

    //飞行状态控制器
    private bool isSkillOver = false;
    /// <summary>
    /// Set only when the press landed within grab range; OnMouseUp launches only in that case.
    /// </summary>
    private bool moveThis = false;
    private bool isSurprise = false;
    private bool isGround = false;
    private bool isDestroyQueued = false; //落地后的销毁只安排一次

    //设置子弹使用开关
    private GameObject bulletUsed;
    /// <summary>
    /// Queue of SunShine bullets in creation order; each Enqueue is paired with one StopGameObject
    /// call that stops the oldest bullet.
    /// </summary>
    private Queue<GameObject> firedBullets = new Queue<GameObject>(); //等待停下的子弹

    public float ThrowSpeed = 1f;

    //物体相对的发射速度
    private float flyNum = 14f;

    //检测开关
    private bool biggerNum;

    //音效源配置
    public AudioSource select;
    public AudioSource fly;
    public AudioSource AttackMusic;


    public LineRenderer TrajectoryLineRenderer;

    public AudioSource specialVoice;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        collider2D = GetComponent<CircleCollider2D>();
        // Bullets are spawned from this copy of the bullet prefab.
        bulletUsed = bullet;
        if(null != TrajectoryLineRenderer && TrajectoryLineRenderer.positionCount != 0)
        {
            TrajectoryLineRenderer.positionCount = 0;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        flied = 0;
        moveThis = false;
        // The integer Random.Range(1, 101) gives 1 to 100, so about one BullNut in 100 is a
        // surprise.
        if(plantType == "BullNut" && Random.Range(1, 101) == 66)
        {
            isSurprise = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        //当时间处于暂停状态的时候，什么都不做
        if(Time.timeScale == 0)
        {
            return;
        }

        MoveWithMouse();

        if (flied == 1 && !isSkillOver)
        {
            if (Input.GetMouseButtonDown(0))
            {
                if (plantType == "PeaShooter")
                {
                    //处理副技能
                    isSkillOver = true;
                    // PeaShooter fires three shots, at 0, 0.3 and 0.6 s, each aimed at the mouse
                    // position when it fires.
                    Attack();
                    Invoke("Attack", 0.3f);
                    Invoke("Attack", 0.6f);
                }
                else if (plantType == "SunFlower")
                {
                    isSkillOver = true;
                    rb.velocity = new Vector3(0, 0, 0);
                    Attack();
                }
            }
            else //如果不点击左键
            {
                // BullNut needs no click: on the first flight frame without a press, it schedules
                // its swelling for 0.3 s later.
                if (plantType == "BullNut")
                {
                    //如果土豆不进行飞行，进行自爆
                    isSkillOver = true;
                    Invoke("Attack", 0.3f);
                }
            }
        }

        // The flag keeps one DestroySelf per plant, after 4 s for BullNut, 2 s for Spikeweed and 3
        // s for others.
        if (flied == 2 && !isDestroyQueued)
        {
            isDestroyQueued = true;
            if(plantType == "BullNut")
            {
                Invoke("DestroySelf", 4f);
            }else if(plantType == "Spikeweed")
            {
                Invoke("DestroySelf", 2f);
            }
            else //对CaP和SunFlower进行的处理
            {
                Invoke("DestroySelf", 3f);
            }
        }

        //尖刺专属逻辑判断
        if (isGround && plantType == "Spikeweed")
        {
            if (!isSkillOver)
            {
                isSkillOver = true;
                rb.isKinematic = true;
                // A grounded Spikeweed turns kinematic and slides right at 8.5 units/s; its Attack
                // then removes it 0.4 s later.
                rb.velocity = new Vector3(8.5f, 0f, 0f);
                Attack();
            }
        }

        //处理摄像机
        if(Vector2.Distance(Camera.main.transform.position, middlePos.position) < 8.5)
        {
            //到了中心范围便会锁住，防止前后摇晃
            if (!isClick)
            {
                MoveCamera();
            }
            else
            {
                // Near the sling centre, a held button stops the camera only before launch, which
                // keeps it steady while aiming.
                if (flied == 1 || flied == 2)
                {
                    MoveCamera();
                }
            }
        }
        else
        {
            if (flied == 1 || flied == 2)
            {
                MoveCamera();
            }
        }

        //处理左键是否点击
        if (Input.GetMouseButtonDown(0))
        {
            isClick = true;
        }
        if (Input.GetMouseButtonUp(0))
        {
            isClick = false;
        }
    }

    private void MoveCamera()
    {
        // Eases only the camera's x toward the plant, clamped to [-3.2, 13.5]; at 60 fps the
        // factor is about 0.054, so each frame closes about 5% of the gap.
        Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position,
            new Vector3(Mathf.Clamp(this.transform.position.x, -3.2f, 13.5f), 
            Camera.main.transform.position.y, Camera.main.transform.position.z), 3.25f * Time.deltaTime);
    }

    private void Attack()//攻击术
    {
        if (plantType == "PeaShooter")
        {
            Vector3 currentMousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);//获取屏幕坐标然后装换为世界坐标
            // Adding the negated camera z moves the point from the camera's z to z = 0.
            currentMousePos += new Vector3(0, 0, -Camera.main.transform.position.z);//获取屏幕相对于Camera坐标系的坐标
            Vector3 offset = currentMousePos - transform.position;
            float angle = Mathf.Atan2(offset.y, offset.x) * Mathf.Rad2Deg;//弧度制-度数
            transform.rotation = Quaternion.AngleAxis(angle,  Vector3.forward);
            // The bullet is rotated -90° from the plant, which now faces the mouse.
            Instantiate(bulletUsed, this.transform.position, Quaternion.Euler(this.transform.eulerAngles + new Vector3(0, 0, -90)));
            AudioPlay(AttackMusic.clip);
        }
        else if (plantType == "SunFlower")
        {
            // Four SunShine bursts start at random delays of 0.1 to 0.7 s, since the integer range
            // gives 1 to 7.
            for (int k = 0; k < 4; k++)
            {
                //创建子弹，子弹的移动本体有转动效果，创建出来的时候可以直接向飞行方向垂直射出
                Invoke("SunShine", 0.1f * Random.Range(1, 8));
            }
            AudioPlay(AttackMusic.clip);
        }else if(plantType == "BullNut")
        {
            // Swells by a factor of 2.2 to 2.8 (8 for the surprise), giving a scale of 1.1 to 1.4
            // (or 4), and mass is multiplied by 1.5 times the factor, e.g. ×3.75 at 2.5 or ×12 for
            // the surprise.
            float growFactor = Random.Range(2.2f, 2.8f);

            if (isSurprise)
            {
                growFactor = 8f; //如果触发了惊喜，那么直接赋值N倍的大小
            }
            this.transform.localScale = new Vector3(0.5f * growFactor , 0.5f * growFactor , 0.5f * growFactor );
            rb.mass *= growFactor * 1.5f;

            AudioPlay(AttackMusic.clip);

            if(isSurprise && null != specialVoice)
            {
                AudioPlay(specialVoice.clip);
            }
        }else if(plantType == "Spikeweed")
        {
            AudioPlay(AttackMusic.clip);
            Invoke("DestroySelf", 0.4f);
        }
    }

    private void StopGameObject()
    {
        // Stops the oldest queued bullet; the call count always matches the enqueue count.
        GameObject bulletObj = firedBullets.Dequeue();
        bulletObj.GetComponent<Rigidbody2D>().velocity = new Vector3(0f, 0f, 0f);
    }

    private void SunShine()
    {
        // The integer Random.Range(3, 4) always returns 3, so each burst makes three bullets,
        // twelve per skill.
        for (int k = 0; k < Random.Range(3, 4); k++)
        {
            //创建子弹，子弹的移动本体有转动效果，创建出来的时候可以直接向飞行方向垂直射出
            int angleOffset = Random.Range(-20, 20) * k;
            GameObject bullet1 = Instantiate(bulletUsed, this.transform.position, Quaternion.Euler(this.transform.eulerAngles + new Vector3(0, 0, angleOffset)));
            bullet1.transform.Translate(this.transform.up * Random.Range(1, 5) * Time.deltaTime, Space.World);
            firedBullets.Enqueue(bullet1);
            // Each bullet is stopped 0.4 to 0.8 s after it spawns.
            Invoke("StopGameObject", 0.4f * Random.Range(1f, 2f));
        }
    }


    private void MoveWithMouse()
    {
        if (isMove)
        {
            //将点击坐标映射到世界坐标系上
            transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            transform.position += new Vector3(0, 0, -Camera.main.transform.position.z);

            //处理最大位置
            if (Vector2.Distance(transform.position, middlePos.position) >= maxDis)
            {
                // Pulls the plant back onto the maxDis circle in the same direction, e.g. a mouse
                // 2 units away with maxDis 1.2 is placed 1.2 units out.
                transform.position = middlePos.position + (transform.position - middlePos.position).normalized * maxDis;
            }

            Line();

            //动态显示可以拉的最大距离 seat写成了static，只有第一次编译会加载，所以需要判空
            if (null == seat)
            {
                //静态加载seat物体，防止生成多个
                seat = Instantiate(seatGameObject, transform.position, Quaternion.identity);
            }

            //动态移动落点(而不是点击的时候再直接创建)
            seat.transform.position = transform.position;
            DrawFlyLine();
        }
    }

    private void OnMouseDown()
    {
        //当时间处于暂停状态的时候，什么都不做
        if (Time.timeScale == 0)
        {
            return;
        }

        isClick = true;
        //得到被点击的Platform的x值
        float negatedMouseX = - Camera.main.ScreenToWorldPoint(Input.mousePosition).x;
        float grabRange = maxDis;

        if (collider2D.radius == 0)
        {
            // A zero radius makes the range zero, so no press can pass the strict comparison
            // below.
            grabRange = collider2D.radius;
        }
        // Both sides are negated, which is the same as the mouse x lying within grabRange of the
        // sling centre's x.
        if (negatedMouseX > -middlePos.position.x - grabRange && negatedMouseX < -middlePos.position.x + grabRange)
        {
            AudioPlay(select.clip);
            moveThis = true;
            if (flied == 0)
            {
                // Dragging starts only before launch; being kinematic keeps physics from pulling
                // the plant away while it is held.
                isMove = true;
                rb.isKinematic = true;
            }
        }
    }

    private void OnMouseUp()
    {
        //当时间处于暂停状态的时候，什么都不做
        if (Time.timeScale == 0)
        {
            return;
        }

        isClick = false;
        if (moveThis)
        {
            if (flied == 0)
            {
                isMove = false;
                flied = 1; //进入飞行状态
                rb.isKinematic = false;
                DeleteLine();
                Fly();
                //销毁落点
                if (null != seat)
                {
                    Destroy(seat);
                }
            }
        }
    }

    //开始起飞
    private void Fly()
    {
        AudioPlay(fly.clip);
        //按照方向靠近middlePos的值起飞
        //改成和方向进行绑定
        rb.velocity = (middlePos.position - transform.position) * flyNum * ThrowSpeed;

        if(plantType == "BullNut" && isSurprise)
        {
            // The surprise BullNut turns kinematic 1.2 s into flight and then glides right at 5
            // units/s without gravity.
            Invoke("Surprise", 1.2f);
        }

        // Fallback removal 5 s after launch, independent of the flied == 2 scheduling.
        Invoke("DestroySelf", 5f);
    }

    private void Surprise()
    {
        rb.isKinematic = true;
        rb.velocity = new Vector3(5f, 0f, 0f);
    }

    private void Line()
    {
        //设施位置 .position 获取或者设置位置，如果放在awake里面，就成了初始位置，放到这里每次都会变化
        rightRenderer.SetPosition(0, rightPos.position);
        rightRenderer.SetPosition(1, transform.position); //TransForm是指组件相关，而Position是在哪摆放

        leftRenderer.SetPosition(0, leftPos.position);
        leftRenderer.SetPosition(1, transform.position);
    }

    private void DeleteLine()
    {
        // Collapses both band ends onto their anchors once the plant is released.
        rightRenderer.SetPosition(1, rightPos.position);
        leftRenderer.SetPosition(1, leftPos.position);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {

        // Any of these four tags ends the flight (flied 1 to 2); after that, only Spikeweed still
        // records ground contact, which starts its slide.
        switch (collision.tag)
        {
            case "Ground":
                if(flied == 1)
                {
                    //表示碰撞到了物体
                    if (!isGround)
                    {
                        isGround = true;
                    }
                    flied = 2;
                }
                else if(flied == 2)
                {
                    if (!isGround && plantType == "Spikeweed")
                    {
                        isGround = true;
                    }
                }
                break;
            case "Pig":
                if(flied == 1)
                {
                    flied = 2;
                }
                break;
            case "SuperPig":
                if(flied == 1)
                {
                    flied = 2;
                }
                break;
            case "Mood":
                if(flied == 1)
                {
                    flied = 2;
                }
                break;
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        string colliderTag = "";
        if (collision.transform.tag != null)
        {
            colliderTag = collision.transform.tag;
        }

        // Mirrors the Ground case in OnTriggerEnter2D, so both trigger and solid ground colliders
        // end the flight.
        if (colliderTag == "Ground")
        {

            if (flied == 1)
            {
                print("起飞碰到地面");
                if (!isGround)
                {
                    isGround = true;
                }
                flied = 2;
            }
            else if (flied == 2)
            {
                if (!isGround && plantType == "Spikeweed")
                {
                    isGround = true;
                    print("碰到地面");
                }
            }
        }
    }

    private void DestroySelf()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so in
        // that case only Next is called.
        if(null == this)
        {
            GameManager.instance.Next();
        }
        else
        {
            GameManager.instance.birds.Remove(this);
            Instantiate(boomPrefab, this.transform.position, Quaternion.identity);
            Destroy(this.gameObject);
            GameManager.instance.Next();
        }
    }

    public void AudioPlay(AudioClip clip)
    {
        AudioSource.PlayClipAtPoint(clip, transform.position);
    }

    private void DrawFlyLine()
    {
        Vector3 direction = this.middlePos.position - this.transform.position;

        //设定40次点
        int pointCount = 40;

        Vector3[] positions = new Vector3[pointCount + 1];
        positions[0] = transform.position;

        // Uses the same velocity formula as Fly, so the preview matches the real launch.
        Vector3 velocity = direction * flyNum * ThrowSpeed;

        //循环计算 "x = 速度 * t              y = 重力加速度 * t^2 / 2     Physics.gravity跟随环境的重力加速度  运动的力学公式"

        for (int i = 1; i < pointCount; i++)
        {
            //Time.fixedDeltaTime 转化成时间频率
            float temp = i * Time.fixedDeltaTime;//速度 * t；
            positions[i] = positions[0] + velocity * temp + 0.5f * Physics.gravity * Mathf.Pow(temp, 2);
        }

        // The first five samples are skipped so the line starts a little away from the plant;
        // indices 5 to 39 give 35 points, covering t up to 39 × fixedDeltaTime (0.78 s at 0.02).
        TrajectoryLineRenderer.positionCount = pointCount - 5;

        //将点赋给线条渲染器
        for (int i = 5; i < pointCount; i++)
        {
            TrajectoryLineRenderer.SetPosition(i - 5, positions[i]);
        }

    }
}
