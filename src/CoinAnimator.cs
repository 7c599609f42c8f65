/*
 * Spawns twenty copies of the coin prefab under this object and floats them upward each frame,
 * sending any coin above y 50 back near the bottom with a new x and scale. Start fills the coins
 * and speeds arrays, which Update reads by shared index, so Update relies on Start having run
 * first.
 */
using Assets.Code.Managers;
using UnityEngine;
using UnityEngine.UI;

public class CoinAnimator : MonoBehaviour
{
    public GameObject coin;
    GameObject[] coins = new GameObject[20];
    float[] speeds = new float[20];
    
    public void Start()
    {
        for (int i = 0; i < 20; i++)
        {
            coins[i] = Instantiate(coin);
            coins[i].transform.localPosition = new Vector3(Random.Range(-100, 100), Random.Range(-250, 10), 0);
            float scale = Random.Range(0.3f, 1f);
            coins[i].transform.localScale = new Vector3(scale, scale, 1);
            coins[i].transform.parent = transform;
            
            // Integer Range excludes the max, so speeds are whole units per second from 50 to 149.
            speeds[i] = Random.Range(50, 150);
        }
    }
    
    public void Update()
    {
        for (int i = 0; i < 20; i++)
        {
            var cur = coins[i].transform.localPosition;

            if (cur.y > 50)
            {
                cur.y = Random.Range(-100, -60);
                cur.x = Random.Range(-100, 100);
                float scale = Random.Range(0.2f, 1f);
                coins[i].transform.localScale = new Vector3(scale, scale, 1);
            }
            else
            {
                cur.y += Time.deltaTime * speeds[i];
            }
            
            coins[i].transform.localPosition = cur;
        }
    }
}
