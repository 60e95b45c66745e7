/*
 * Moves its own transform along a polyline while keeping the current z. Speed is blended between
 * minSpeed and maxSpeed by a curve of the fraction travelled. The owner must call update each
 * frame, and nothing moves in Idle. move starts a new path, or while moving splices the new points
 * in at the travelled distance through MovePath.change. Flip, start, stop and vertical-movement
 * events report direction changes, start and end.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathMovementController : MonoBehaviour
{
    public delegate void onFlipDelegate(bool isRight);
    public delegate void onStartDelegate();
    public delegate void onStopDelegate();
    public delegate void onVerticalMovement(bool isVertical);

    public float maxSpeed;
    public float minSpeed;
    public float maxBufferDist;
    /// <summary>
    /// Public copy of m_state, refreshed at the start of each update; writing to it has no effect
    /// on movement.
    /// </summary>
    public State state = State.Idle;
    public Effect effect = Effect.Constant;


    private State m_state = State.Idle;
    private MovePath m_path = new MovePath();
    /// <summary>
    /// Distance travelled along the path from its first point, reset to 0 when the move ends.
    /// </summary>
    private float m_travelDist = 0;
    private float m_bufferDist = 0;
    private bool m_bufferFlag = false;
    private bool m_isVerticalMove = false;
    /// <summary>
    /// Only flips are reported, so setFacingRight lets the owner sync the starting direction with
    /// its sprite.
    /// </summary>
    private bool m_facingRight = true;

    private event onFlipDelegate _onFlipEvent;
    private event onStartDelegate _onStartEvent;
    private event onStopDelegate _onStopEvent;
    private event onVerticalMovement _onVerticalMovement;

    public float velocity
    {
        // Alias for maxSpeed.
        get { return maxSpeed; }
        set { maxSpeed = value; }
    }

    public MovePath path
    {
        get { return m_path; }
    }

    public void update(float deltaTime)
    {
        state = m_state;

        if (m_state == State.Move)
        {
            _onMoving(deltaTime);
        }
    }

    public void setFacingRight(bool isRight)
    {
        m_facingRight = isRight;
    }
    /// <summary>
    /// All four handlers are added together; unsubscribing is not offered.
    /// </summary>
    public void registerEvent(onFlipDelegate flip, onStartDelegate start, onStopDelegate stop, onVerticalMovement ver)
    {
        _onFlipEvent += flip;
        _onStartEvent += start;
        _onStopEvent += stop;
        _onVerticalMovement += ver;
    }

    /// <summary>
    /// While already moving, the travelled distance is kept and the path is spliced, and
    /// _moveChanged recomputes the buffer without raising the start event. When idle, the path is
    /// replaced and movement starts.
    /// </summary>
    public void move(Vector3[] pathPoints)
    {
        if (m_state == State.Move)
        {
            if (m_travelDist == 0)
            {
                m_path.set(pathPoints);
            }
            else
            {
                m_path.change(m_travelDist, pathPoints);
            }

            _moveChanged();
            return;
        }

        m_path.set(pathPoints);
        _moveStart();
    }
    /// <summary>
    /// Stops, clears the path and raises the stop event, but only while moving.
    /// </summary>
    public void halt()
    {
        if (m_state == State.Move)
        {
            _moveEnd();
        }
    }


    //----------- inner -----------
    private void _onMoving(float deltaTime)
    {
        float posZ = transform.position.z;
        float v = 0;
        // Constant gives v = 1 and so always maxSpeed; the curve effects take the fractions
        // travelled and buffered of the total path.
        switch (effect)
        {
            case Effect.Constant:
                v = 1.0f;
                break;
            case Effect.FastSlow:
                v = Func.curve_fastSlow(m_travelDist / m_path.totalDistance, m_bufferDist/m_path.totalDistance);
                break;
            case Effect.SlowFast:
                v = Func.curve_slowFast(m_travelDist / m_path.totalDistance, m_bufferDist / m_path.totalDistance);
                break;
            case Effect.SlowFastSlow:
                v = Func.curve_slowFastSlow(m_travelDist / m_path.totalDistance, m_bufferDist / m_path.totalDistance);
                break;
        }

        // minSpeed 1, maxSpeed 5, v 0.5 and deltaTime 0.1 give (1 + 4 × 0.5) × 0.1 = 0.3 units
        // this frame.
        float dist = (minSpeed + (maxSpeed - minSpeed) * v) * deltaTime;           

        //updata distence
        m_travelDist += dist;

        //set position
        int idx = m_path.getPointIdx(m_travelDist);
        if (idx != -1)
        {
            // Points (0,0),(3,0),(3,4) with 4 travelled give idx 2; the position is (3,0) + (0,1)
            // × (4 − 3) = (3,1).
            Vector3 v3_dire = m_path.points[idx] - m_path.points[idx - 1];
            Vector3 v3_dire_n = v3_dire.normalized;
            Vector3 v3_pos = m_path.points[idx - 1] + v3_dire_n * (m_travelDist - m_path.getDistance(idx - 1));
            v3_pos.z = posZ;
            transform.position = v3_pos;

            //right or left
            if (_onFlipEvent != null)
            {
                if (v3_dire_n.x > 0 && !m_facingRight)
                {
                    _onFlipEvent(m_facingRight = true);
                }
                else if (v3_dire_n.x < 0 && m_facingRight)
                {
                    _onFlipEvent(m_facingRight = false);
                }
            }

            //event
            if (m_isVerticalMove)
            {
                // A normalized y within ±0.001 counts as horizontal; the event fires only when the
                // state switches.
                if (v3_dire_n.y < 0.001f && v3_dire_n.y > -0.001f)
                {
                    m_isVerticalMove = false;
                    if (_onVerticalMovement != null)
                    {
                        _onVerticalMovement(m_isVerticalMove);
                    }
                }
            }
            else
            {
                if (v3_dire_n.y > 0.001f || v3_dire_n.y < -0.001f)
                {
                    m_isVerticalMove = true;
                    if (_onVerticalMovement != null)
                    {
                        _onVerticalMovement(m_isVerticalMove);
                    }
                }
            }
        }
        else //The last point
        {
            // Reached when the travelled distance is at or past the total; only the facing is
            // updated here, from the last segment, and the position is snapped below.
            Vector3 v3_dire = (m_path.points[m_path.points.Count - 1] - m_path.points[m_path.points.Count - 2]).normalized;
            if (_onFlipEvent != null)
            {
                if (v3_dire.x > 0 && !m_facingRight)
                {
                    _onFlipEvent(m_facingRight = true);
                }
                else if (v3_dire.x < 0 && m_facingRight)
                {
                    _onFlipEvent(m_facingRight = false);
                }
            }
        }



        //if get the end, stop the sport.
        if (m_travelDist >= m_path.totalDistance)
        {
            Vector3 v3_pos = m_path.points[m_path.points.Count - 1];
            v3_pos.z = posZ;
            // Snaps to the last point so overshoot from a large step does not leave the object
            // past the end.
            transform.position = v3_pos;
            
            _moveEnd();
        }
    }

    private void _moveStart()
    {
        m_bufferFlag = true;
        m_state = State.Move;
        _onStart();

        if (_onStartEvent != null)
        {
            _onStartEvent();
        }
    }
    private void _moveEnd()
    {
        // Clearing the path and distance lets the next move start from scratch through set.
        m_path.clear();
        m_travelDist = 0;
        m_bufferFlag = false;
        m_state = State.Idle;

        if (_onStopEvent != null)
        {
            _onStopEvent();
        }
    }
    private void _moveChanged()
    {
        _onStart();
    }


    private void _onStart()
    {
        // The buffer is capped at the path length, so the buffer fraction passed to the curves
        // never exceeds 1.
        m_bufferDist = maxBufferDist;
        if (m_path.totalDistance < m_bufferDist)
        {
            m_bufferDist = m_path.totalDistance;
        }

        if (minSpeed == 0)
        {
            // A curve value of 0 leaves the speed at minSpeed, so raising a zero minSpeed keeps
            // the travelled distance growing; this permanently changes the public field.
            minSpeed = 0.05f;
        }
    }


    public enum State
    {
        Idle,
        Move
    }
    public enum Effect
    {
        Constant,
        SlowFast,
        FastSlow,
        SlowFastSlow
    }
    /// <summary>
    /// lengths[i] is the length of the segment ending at point i, so lengths[0] is always 0, and
    /// totalDistance is their sum.
    /// </summary>
    public class MovePath
    {
        private float _totalDistance = 0;
        private List<Vector3> _points = new List<Vector3>();
        private List<float> _lengths = new List<float>();

        public float totalDistance
        {
            get { return _totalDistance; }
        }
        public List<float> lengths
        {
            get { return _lengths; }
        }
        public List<Vector3> points
        {
            get { return _points; }
        }

        /// <summary>
        /// Points (0,0),(3,0),(3,4) give lengths 0, 3, 4 and a total of 7.
        /// </summary>
        public void set(Vector3[] points)
        {
            clear();

            _points.AddRange(points);
            _lengths.Add(0); //First point
            for (int i = 1; i < _points.Count; ++i)
            {
                _lengths.Add((_points[i] - _points[i - 1]).magnitude);
                _totalDistance += this._lengths[i];
            }
        }
        /// <summary>
        /// Finds the first point whose cumulative distance reaches dist, drops it and every later
        /// point, appends the new points, and recomputes lengths from there. With
        /// (0,0),(3,0),(3,4), dist 2 and new points (2,0),(2,5), the result is (0,0),(2,0),(2,5),
        /// lengths 0, 2, 5 and total 7, so distance 2 lands exactly on (2,0). A dist past the total
        /// changes nothing.
        /// </summary>
        public void change(float dist, Vector3[] points)
        {
            if (dist > _totalDistance)
            {
                return;
            }

            int idx = 0;
            float t_dist = 0;
            for(; idx<_lengths.Count; ++idx)
            {
                t_dist += _lengths[idx];
                if (t_dist >= dist)
                {
                    break;
                }
            }

            this._points.RemoveRange(idx, _points.Count - idx);
            this._points.AddRange(points);

            this._totalDistance = t_dist - _lengths[idx];
            this._lengths.RemoveRange(idx, _lengths.Count - idx);
            for (; idx < _points.Count; ++idx)
            {
                _lengths.Add((_points[idx] - _points[idx - 1]).magnitude);
                _totalDistance += this._lengths[idx];
            }
        }
        public void clear()
        {
            _totalDistance = 0;
            _points.Clear();
            _lengths.Clear();
        }

        /// <summary>
        /// Cumulative distance up to and including point idx, with idx clamped to the last point.
        /// </summary>
        public float getDistance(int idx)
        {
            if (idx >= _points.Count)
            {
                idx = _points.Count - 1;
            }

            float d = 0;

            for (int i = 0; i <= idx; ++i)
            {
                d += _lengths[i];
            }

            return d;
        }
        /// <summary>
        /// Uses strict &gt;, so a distance exactly on a vertex picks the next point. Returns -1
        /// once dist reaches the total.
        /// </summary>
        public int getPointIdx(float dist)
        {
            float d = 0;
            for (int i = 0; i < _points.Count; ++i)
            {
                d += _lengths[i];
                if (d > dist)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
