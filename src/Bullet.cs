using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]

public class Bullet : MonoBehaviour
{
    public string bulletType; //发射它的植物类型
    public float speed = 10f;

    // Start is called before the first frame update
    void Start()
    {
        //沿自身的上方向飞行
        GetComponent<Rigidbody2D>().velocity = transform.up * speed;
    }
}
