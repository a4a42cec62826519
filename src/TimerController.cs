/*
 * Counts down the fight timer on the UI canvas, but only while not paused and while S_Controller
 * reports round 3. Time can be added at once with AddTime or in five animated steps with
 * AddMinionTime; both record the new total as MaxTime. Once the time drops below 5 s, the text
 * turns red a single time.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TimerController : MonoBehaviour
{
    private float time;
    private float maxTime;
    private Text textTimer;
    private Image imageTimer;
    private S_Controller s_controller;
    private bool pause;
    private bool timeWarningSet;

    public bool Pause { get => pause; set => pause = value; }
    public bool TimeWarningSet { get => timeWarningSet; set => timeWarningSet = value; }
    /// <summary>
    /// Named Time, which hides UnityEngine.Time inside this class, so Update writes out the frame
    /// delta's class in full.
    /// </summary>
    public float Time { get => time; set => time = value; }
    public float MaxTime { get => maxTime; set => maxTime = value; }
    public Text TextTimer { get => textTimer; set => textTimer = value; }

    private void Start()
    {
        imageTimer = transform.Find("UICanvas/Timer/Clock").GetComponent<Image>();
        textTimer = transform.Find("UICanvas/Timer/TimeText").GetComponent<Text>();
        s_controller = GameObject.Find("Game").GetComponent<S_Controller>();
        // F01 formats with one decimal, so 12.34 shows as 12.3.
        textTimer.text = time.ToString("F01");
    }

    private void Update()
    {
        if (!pause && s_controller.Round == 3)
        {
            time -= UnityEngine.Time.deltaTime;
            textTimer.text = time.ToString("F01");
            // TimeWarningSet makes the red warning fire only once; nothing in this class clears
            // it.
            if (time < 5 && !TimeWarningSet)
            {
                SetTimeWarning();
            }
        }
    }

    public void AddTime(float _time)
    {
        time += _time;
        // MaxTime becomes the new total, not the amount that was added.
        maxTime = time;
        textTimer.text = time.ToString("F01");
    }

    public IEnumerator AddMinionTime(float _time)
    {
        // For _time 10, each of the 5 steps adds 2 at 0.05 s intervals, after a 1.5 s delay and a
        // pulse of the clock.
        int steps = 5;
        float stepTime = _time / steps;
        yield return new WaitForSeconds(1.5f);
        AnimateTimer();
        for (int i = 0; i < steps; i++)
        {
            time += stepTime;
            textTimer.text = time.ToString("F01");
            yield return new WaitForSeconds(0.05f);
        }
        maxTime = time;
    }

    public void HideTimer()
    {
        textTimer.transform.parent.gameObject.SetActive(false);
    }

    public void SetTimeWarning()
    {
        TimeWarningSet = true;
        textTimer.CrossFadeColor(Color.red, 0.5f, true, true);
    }

    void AnimateTimer()
    {
        // Killing running tweens and resetting the scale lets back-to-back pulses start from size
        // 1; 4 yoyo loops of 0.1 s grow and shrink the clock twice over 0.4 s.
        imageTimer.transform.DOKill();
        textTimer.transform.DOKill();
        imageTimer.transform.localScale = new Vector3(1, 1, 1);
        textTimer.transform.localScale = new Vector3(1, 1, 1);
        imageTimer.transform.DOScale(1.5f, 0.1f).SetLoops(4, LoopType.Yoyo);
        textTimer.transform.DOScale(1.5f, 0.1f).SetLoops(4, LoopType.Yoyo);
    }
}
