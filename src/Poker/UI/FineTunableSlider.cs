/*
 * A UISlider that can be held to step repeatedly. StartIncreaseValue or StartDecreaseValue sets a
 * signed speed and starts a coroutine that adds it to value every 0.15 seconds until value reaches
 * 0 or 1. StopChangeValue ends the stepping early.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Wellezo.Poker.UI
{
   public class FineTunableSlider : UISlider
   {
       public const int MinimumNumberOfSteps = 2;

       protected const float DefaultInterval = 0.15f;  //seconds

       public float sliderSpeed = 0f;
       protected float speed = 0f;

       public int NumberOfSteps
       {
           get { return this.numberOfSteps; }
           set 
           { 
               this.numberOfSteps = Math.Max(value, MinimumNumberOfSteps); 
               // The step is one gap between evenly spaced stops; for example, 5 steps gives 1 / 4
               // = 0.25 per tick.
               this.sliderSpeed = this.numberOfSteps > 1 ? (1.0f / ((float)this.numberOfSteps -1.0f)) : 1.0f;
           }
       }

       public float TimeInterval
       {
           get { return DefaultInterval; }
       }

       public void StartIncreaseValue()
       {
            this.speed = this.sliderSpeed;
            base.StartCoroutine("ChangeValue");
       }

       public void StartDecreaseValue()
       {
            this.speed = -1.0f * this.sliderSpeed;
            base.StartCoroutine("ChangeValue");
       }

       public void StopChangeValue()
       {
            base.StopCoroutine("ChangeValue");
       }

       private IEnumerator ChangeValue ()
       {
           while (true) 
            {
                // The first step is applied at once, before any wait.
                value += this.speed;
                if (value <= 0f || value >= 1f)
                {
                    break;
                }
                yield return new WaitForSeconds(this.TimeInterval);
            }
       }
   }
}
