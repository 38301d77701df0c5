using UnityEngine;

/// <summary>
/// Hides its own object after 3 seconds and resets the timer, so each time the object is enabled
/// again it shows for another 3 seconds.
/// </summary>
public class UnInternetTipsAuto : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }
    /// <summary>
    /// 计时器
    /// </summary>
    float _timer;
    // Update is called once per frame
    void Update()
    {
        _timer += Time.deltaTime;
        if (_timer>  3f)
        {
            _timer = 0;
            gameObject.SetActive(false);
        }
    }
}
