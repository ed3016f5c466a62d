/*
 * Draws an edge-of-screen arrow toward one player's character when that character is off screen.
 * Init caches the screen size as ratios to a 1920x1080 reference, along with the four screen
 * corners centred on the origin. Each Update projects the player into reference units measured
 * from the screen centre and turns the arrow toward it. It then uses LineIntersection to find
 * where the line from the centre to the player crosses a screen edge, and shows the image only
 * when such a crossing exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeathTotemPointerLogic : MonoBehaviour {

    public int playerNumber;

    RectTransform thisRectTrans;
    Image thisImage;
    Vector2 screenOffset;
    Vector2 screenTopLeft;
    Vector2 screenTopRight;
    Vector2 screenBottomLeft;
    Vector2 screenBottomRight;
    

    float screenRatioX;
    float screenRatioY;

    void Start () {

        Init();
    }
	
	void Update ()
    {
        PlayerControls player = PlayerManager.GetPlayerControlsInSlot(playerNumber);
        if (player == null) { return; }
        Vector2 origPos = Camera.main.WorldToScreenPoint(player.transform.position);
        // Example at 1920x1080, where both ratios are 1: a player projected to screen point (2400,
        // 540) becomes (1440, 0), to the right of centre.
        Vector2 playerPos = new Vector2(screenRatioX * origPos.x, screenRatioY * origPos.y) - screenOffset;
        // Atan2 with the arguments as (x, -y) gives 90 degrees for a target straight to the right,
        // so after subtracting 90 the arrow's z rotation there is 0.
        float angle = Mathf.Rad2Deg * VectorToAngle(playerPos.normalized);
        thisRectTrans.eulerAngles = new Vector3(0, 0, angle - 90);
        Vector2 intersectPos = Vector2.zero;
        // In the example above the crossing is (960, 0) on the right edge. An on-screen player
        // yields no crossing, which hides the image and leaves the position at zero.
        thisImage.enabled = OutsideOfScreen(playerPos, out intersectPos); 
        thisRectTrans.anchoredPosition = new Vector2(intersectPos.x * screenRatioX, intersectPos.y * screenRatioY);
    }

    float VectorToAngle(Vector2 vector)
    {
        return (Mathf.Atan2(vector.x, -vector.y));
    }

    bool OutsideOfScreen(Vector2 _playerPos, out Vector2 intersectPos)
    {
        Vector2 tempVec = Vector2.zero;
        // Converts from reference units back to pixels, because the corner vectors built in Init
        // are in pixels.
        _playerPos = new Vector2(_playerPos.x * (Screen.width / 1920f), _playerPos.y * (Screen.height / 1080f));
        // Edges are tried top, right, bottom, left, and the first hit wins, which decides the
        // result when the line passes through a corner.
        if (LineIntersection(Vector2.zero, _playerPos, screenTopLeft, screenTopRight, out tempVec))
        {
            intersectPos = tempVec;
            return true;
        }
        else if (LineIntersection(Vector2.zero, _playerPos, screenTopRight, screenBottomRight, out tempVec))
        {
            intersectPos = tempVec;
            return true;
        }
        else if (LineIntersection(Vector2.zero, _playerPos, screenBottomLeft, screenBottomRight, out tempVec))
        {
            intersectPos = tempVec;
            return true;
        }
        else if (LineIntersection(Vector2.zero, _playerPos, screenTopLeft, screenBottomLeft, out tempVec))
        {
            intersectPos = tempVec;
            return true;
        }
        else
        {
            intersectPos = Vector2.zero;
            return false;
        }
    }

    void Enabled()
    {
        Init();
    }

    void Init()
    {
        thisRectTrans = GetComponent<RectTransform>();
        thisImage = GetComponent<Image>();
        screenRatioX = 1920f / Screen.width;
        screenRatioY = 1080f / Screen.height;
        screenOffset = new Vector2((Screen.width / 2f) * screenRatioX, (Screen.height / 2f) * screenRatioY);
        screenTopLeft = new Vector2(-Screen.width / 2f, Screen.height / 2f);
        screenTopRight = new Vector2(Screen.width / 2f, Screen.height / 2f);
        screenBottomLeft = new Vector2(-Screen.width / 2f, -Screen.height / 2f);
        screenBottomRight = new Vector2(Screen.width / 2f, -Screen.height / 2f);

        thisImage.color = PlayerManager.GetPlayerInSlot(playerNumber).color;
    }

    public static bool LineIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, out Vector2 intersection)
    {
        var d1x = p2.x - p1.x;
        var d2x = p3.x - p4.x;

        float minP1X, maxP1X;
        // After this branch minP1X holds the larger and maxP1X the smaller of p1.x and p2.x. The
        // test below rejects the pair when their x ranges do not overlap, and the y block repeats
        // the same check.
        if (d1x < 0)
        {
            maxP1X = p2.x;
            minP1X = p1.x;
        }
        else
        {
            minP1X = p2.x;
            maxP1X = p1.x;
        }

        if (d2x > 0)
        {
            if (minP1X < p4.x || p3.x < maxP1X) { goto _Error; }
        }
        else
        {
            if (minP1X < p3.x || p4.x < maxP1X) { goto _Error; }
        }

        float minP1Y, maxP1Y;
        var d1y = p2.y - p1.y;
        var d2y = p3.y - p4.y;

        if (d1y < 0)
        {
            maxP1Y = p2.y;
            minP1Y = p1.y;
        }
        else
        {
            minP1Y = p2.y;
            maxP1Y = p1.y;
        }

        if (d2y > 0)
        {
            if (minP1Y < p4.y || p3.y < maxP1Y) { goto _Error; }
        }
        else
        {
            if (minP1Y < p3.y || p4.y < maxP1Y) { goto _Error; }
        }

        // val1/num and val2/num are the crossing's positions along the first and second segment,
        // and each must lie between 0 and 1; a num of zero means the lines are parallel. Example:
        // p1 (0,0), p2 (2,2), p3 (0,2) and p4 (2,0) give val1 -4 and num -8, so the point is p1
        // plus 0.5 times (2,2), which is (1,1).
        var diffx = p1.x - p3.x;
        var diffy = p1.y - p3.y;
        var val1 = d2y * diffx - d2x * diffy;
        var num = d1y * d2x - d1x * d2y;

        if (num > 0)
        {
            if (val1 < 0 || val1 > num) { goto _Error; }
        }
        else
        {
            if (val1 > 0 || val1 < num) { goto _Error; }
        }

        var val2 = d1x * diffy - d1y * diffx;
        if (num > 0)
        {
            if (val2 < 0 || val2 > num) { goto _Error; }
        }
        else
        {
            if (val2 > 0 || val2 < num) { goto _Error; }
        }

        if (num == 0) { goto _Error; }

        float mu = val1 * d1x;
        intersection.x = p1.x + mu / num;
        mu = val1 * d1y;
        intersection.y = p1.y + mu / num;
        return true;

    _Error:
        intersection = new Vector2();
        return false;
    }
}
