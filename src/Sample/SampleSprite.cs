/*
 * Keeps a texture and a four-vertex quad as large as the texture, with the position, pivot,
 * rotation in degrees and scale needed to place the quad in 2D. Each constructor calls SetTexture,
 * which builds the quad, and then sets the transform values. The text constructor first draws the
 * string into an Image and uploads it into a new Texture2D. CreateModelMatrix turns the stored
 * values into one matrix for drawing the Vertices with the Texture. Dispose releases the vertex
 * buffer and texture that SetTexture made.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;

namespace Sample
{
  public class SampleSprite : IDisposable
  {
    private VertexBuffer vertices; // 頂点ハンドル
    private float positionX;
    private float positionY;
    /// <summary>
    /// The pivot is measured in pixels from the quad's top-left corner, and rotation and scale
    /// happen around it.
    /// </summary>
    private float centerX;
    private float centerY;
    /// <summary>
    /// Kept in degrees and turned into radians only in CreateModelMatrix.
    /// </summary>
    private float degree;
    private float scaleX;
    private float scaleY;
    private Texture2D texture;
    
    public SampleSprite(Texture2D texture, float positionX, float positionY)
    {
      SetTexture(texture);
      this.PositionX = positionX;
      this.PositionY = positionY;
      // Width and Height are integers, so this is integer division: a 33-pixel-wide texture gets
      // CenterX 16.
      this.CenterX = texture.Width / 2;
      this.CenterY = texture.Height / 2;
      this.Degree = 0.0F;
      this.ScaleX = 1.0F;      
      this.ScaleY = 1.0F;      
    }

    public SampleSprite(Texture2D texture, float positionX, float positionY, float degree, float scale)
    {
      SetTexture(texture);
      this.PositionX = positionX;
      this.PositionY = positionY;
      this.CenterX = texture.Width / 2;
      this.CenterY = texture.Height / 2;
      this.Degree = degree;
      this.ScaleX = scale;      
      this.ScaleY = scale;      
    }

    public SampleSprite(Texture2D texture, float positionX, float positionY, float centerX, float centerY, float degree, float scaleX, float scaleY)
    {
      SetTexture(texture);
      this.PositionX = positionX;
      this.PositionY = positionY;
      this.CenterX = centerX;
      this.CenterY = centerY;
      this.Degree = degree;
      this.ScaleX = scaleX;      
      this.ScaleY = scaleY;      
    }

    public SampleSprite(string text, uint argb, Font font, int positionX, int positionY)
    {
      int w = font.GetTextWidth(text);
      int h = font.Metrics.Height;
      // The image is at most 2048 pixels wide, so the part of a longer text past that width is not
      // drawn.
      w = Math.Min(w, 2048);
      Image image = new Image(ImageMode.Rgba, new ImageSize(w, h), new ImageColor(0, 0, 0, 0));
      // argb packs alpha in bits 24–31, red in 16–23, green in 8–15 and blue in 0–7. For example,
      // 0xFF00FF00 gives opaque green. ImageColor takes them in red, green, blue, alpha order.
      image.DrawText(text, new ImageColor((int)(argb >> 16) & 0xff, (int)(argb >> 8) & 0xff, (int)(argb) & 0xff, (int)(argb >> 24) & 0xff), font, new ImagePosition(0, 0));
      Texture2D texture = new Texture2D(w, h, false, PixelFormat.Rgba);
      texture.SetPixels(0, image.ToBuffer(), 0, 0, w, h);
      image.Dispose();
      this.SetTexture(texture);
      this.PositionX = positionX;
      this.PositionY = positionY;
      this.CenterX = texture.Width / 2;
      this.CenterY = texture.Height / 2;
      this.Degree = 0.0F;
      this.ScaleX = 1.0F;
      this.ScaleY = 1.0F;
      // The sprite keeps its own clone (SetTexture), so the texture made here is released.
      texture.Dispose();
    }

    /*
     * デストラクタ
     */
    public void Dispose()
    {
      // Releases both resources that SetTexture created for this sprite.
      this.vertices.Dispose();
      this.texture.Dispose();
    }

    public float PositionX
    {
      get
      {
        return this.positionX;
      }
      set
      {
        this.positionX = value;
      }
    }

    public float PositionY
    {
      get
      {
        return this.positionY;
      }
      set
      {
        this.positionY = value;
      }
    }

    public float CenterX
    {
      get
      {
        return this.centerX;
      }
      set
      {
        this.centerX = value;
      }
    }

    public float CenterY
    {
      get
      {
        return this.centerY;
      }
      set
      {
        this.centerY = value;
      }
    }

    public float Degree
    {
      get
      {
        return this.degree;
      }
      set
      {
        this.degree = value;
      }
    }

    public float ScaleX
    {
      get
      {
        return this.scaleX;
      }
      set
      {
        this.scaleX = value;
      }
    }

    public float ScaleY
    {
      get
      {
        return this.scaleY;
      }
      set
      {
        this.scaleY = value;
      }
    }

    public VertexBuffer Vertices
    {
      get
      {
        return this.vertices;
      }
    }

    public Texture2D Texture
    {
      get
      {
        return this.texture;
      }
    }


    public void SetTexture(Texture2D texture)
    {
      // Each call makes a new VertexBuffer and replaces the stored texture. Positions are in
      // pixels, so the quad is exactly the texture's size before scaling.
      this.texture = texture.ShallowClone() as Texture2D;
      float x1 = 0.0F;
      float y1 = 0.0F;
      float x2 = texture.Width;
      float y2 = texture.Height;
      this.vertices = new VertexBuffer(4, VertexFormat.Float3, VertexFormat.Float2);
      // The corners go top-left, top-right, bottom-right, bottom-left, and the UVs of stream 1
      // follow the same order.
      this.vertices.SetVertices(0, new float[]{
        x1, y1, 0.0F,
        x2, y1, 0.0F,
        x2, y2, 0.0F,
        x1, y2, 0.0F,
      });
      this.vertices.SetVertices(1, new float[]{
        0.0F, 0.0F,
        1.0F, 0.0F,
        1.0F, 1.0F,
        0.0F, 1.0F,
      });
    }

    /*
     * モデルビュー行列作成
     */
    public Matrix4 CreateModelMatrix()
    {
      Matrix4 n = Matrix4.Translation(new Vector3(-centerX, -centerY, 0.0F)); // 原点を左上から中央へ移動
      Matrix4 t = Matrix4.Translation(new Vector3(positionX + centerX, positionY + centerY, 0.0F)); // 移動
      // Converts degrees to radians, so 90 degrees becomes PI/2.
      Matrix4 r = Matrix4.RotationZ(degree / 180 * (float)Math.PI); // 回転                
      Matrix4 s = Matrix4.Scale(new Vector3(scaleX, scaleY, 1.0F)); // スケール変換
      // Applied right to left: the pivot moves to the origin, then the quad is scaled, then
      // rotated, then moved to position + center. For example, with position (100, 50) and center
      // (16, 16), the pivot (16, 16) goes to (0, 0) and ends at (116, 66) whatever the rotation,
      // so with no rotation or scale the top-left corner is at the position.
      return t * r * s * n;
    }
  }
}
