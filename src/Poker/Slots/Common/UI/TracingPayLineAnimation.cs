/*
 * Traces a pay line by moving a sprite from a left end cap, through each node of the line, to a
 * right end cap. PlayOnce and PlayLoop show the sprite and start the StartMovingSprite coroutine,
 * and Stop hides the sprite and stops the coroutine. When loop is false, the coroutine calls Stop
 * itself after one pass. With reverse set, each pass also travels back through the same points to
 * the left cap.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class TracingPayLineAnimation : PayLineAnimation
    {
        public GameObject sprite = null;
        public bool reverse = false;
        public float tickDuration = 0.5f;
        public Vector3 offset = new Vector3();

        public bool loop = true;

        protected override void PlayOnce()
        {
            sprite.SetActive(true);        

            loop = false;

            StartCoroutine("StartMovingSprite");
        }

        protected override void PlayLoop()
        {
            sprite.SetActive(true);
            
            loop = true;
            
            StartCoroutine("StartMovingSprite");

        }

        protected override void Stop()
        {
            sprite.SetActive(false);

            StopCoroutine("StartMovingSprite");          
        }        

        IEnumerator StartMovingSprite()
        {
            Stack<Vector3> reverseStack = new Stack<Vector3>();

            // The end caps are taken for the rows of the first and last nodes, so the line needs
            // at least one node.
            Vector3 leftCap = nodePositions.GetLeftEndCap(payLine.nodes[0].row);
            Vector3 rightCap = nodePositions.GetRightEndCap(payLine.nodes[payLine.nodes.Count - 1].row);

            ResetPosition(leftCap);

            // Stop hides the sprite, which also ends this loop.
            while (sprite.activeSelf == true)
            {
                if (reverse)
                {
                    // The stack receives the left cap first and then each node. Popping after the
                    // right cap therefore retraces the nodes backwards and ends at the left cap.
                    // Without reverse, the sprite jumps back to the left cap instead.
                    reverseStack.Push(leftCap);
                }
                else
                {
                    ResetPosition(leftCap);
                }

                foreach (Model.PayLineNode node in payLine.nodes)
                {
                    Vector3 position = nodePositions[node.row, node.column];

                    // Each step waits for its move coroutine to finish, so the points are visited
                    // one after another.
                    yield return StartCoroutine(MoveSprite(position, tickDuration));
                    if (reverse)
                    {
                        reverseStack.Push(position);
                    }
                }

                yield return StartCoroutine(MoveSprite(rightCap, tickDuration));

                while (reverseStack.Count > 0)
                {
                    Vector3 position = reverseStack.Pop();

                    yield return StartCoroutine(MoveSprite(position, tickDuration));
                }

                if (loop == false)
                {
                    Stop();
                    break;
                }
            }
        }

        void ResetPosition(Vector3 position)
        {
            sprite.transform.position = position;
        }

        IEnumerator MoveSprite(Vector3 position, float tickDuration)
        {
            // Every target is shifted by offset, including the end caps and the points replayed
            // from the stack.
            position += offset;

            // iTween moves at 1 / tickDuration units per second, so the wait is distance ×
            // tickDuration. For example, a 3-unit move with tickDuration 0.5 runs at 2 units per
            // second and waits 1.5 s.
            float realDuration = (position - sprite.transform.position).magnitude * tickDuration;

            iTween.MoveTo(sprite, iTween.Hash(
                "position", position,
                "speed", 1f / tickDuration,
                "easetype", iTween.EaseType.linear,
                "islocal", false));

            yield return new WaitForSeconds(realDuration);

            // Snaps to the exact target after the wait, so the next move starts from there.
            sprite.transform.position = position;
        }       
    }
}
