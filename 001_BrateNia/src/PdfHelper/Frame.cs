using System;
using PdfSharp.Drawing;
using System.Drawing;
using System.Drawing.Imaging;

namespace BrateNia.PdfHelper
{
    /// <summary>
    /// A classe Frame é o elemento fundamental de qualquer documento PDF. Com ela é possível construir layouts dinamicos e em seu
    /// bojo já incorpora métodos uteis para gerenciamento do layout.
    /// </summary>
    class Frame : IDisposable
    {
        /// <summary>
        /// Tracks the most recently placed child so the next child can be positioned after it; only
        /// the last one is kept.
        /// </summary>
        private Frame LastFrame { get; set; }
        /// <summary>
        /// Bottom of the tallest child added so far (AddFrame), where the next wrapped row starts.
        /// </summary>
        private double RowBottom { get; set; }
        /// <summary>
        /// Fonte padrão tratada pelo elemento.
        /// </summary>
        public XFont Font { get; set; }

        /// <summary>
        /// Espaçamento entre frames
        /// </summary>
        public XSize Spacing { get; set; } = new XSize(0, 0);

        /// <summary>
        /// Gerenciamento automático de padding no frame. Determina o espaçamento entre o texto e a borda do frame em X e Y
        /// </summary>
        public XRect Padding { set; get; } = new XRect(0, 0, 0, 0);

        /// <summary>
        /// Margin que define o espaço entre o frame atual com os demais.
        /// </summary>
        public XRect Margin { get; set; } = new XRect(0, 0, 0, 0);

        /// <summary>
        /// Tamanho do frame em milimetros.
        /// </summary>
        public XSize Size { get; set; } = new XSize(0, 0);

        /// <summary>
        /// Posição do frame ao ser adicionado em um container pai.
        /// </summary>
        public XPoint Position { get; set; } = new XPoint(0, 0);

        /// <summary>
        /// Retorna um Rect do frame total, considerando desconto de margens opcionais.
        /// </summary>
        /// <param name="xMargin">Desconto de margem em X do frame, lado E</param>
        /// <param name="yMargin">Desconto de margem em Y do frame, topo</param>
        /// <param name="rMargin">Desconto de margem em X do frame, lado D</param>
        /// <param name="bMargin">Desconto de margem em Y do frame, inferior</param>
        /// <returns>Retorna um poligono com as especificações dos parametros</returns>
        public XRect TotalRect(double xMargin = 0, double yMargin = 0, double rMargin = 0, double bMargin = 0)
        {
            // A left inset with no right inset is mirrored, so TotalRect(3) shrinks both sides by
            // 3. An explicit zero on the other side cannot be requested once the first side is
            // positive.
            if (xMargin > 0 && rMargin == 0)
            {
                rMargin = xMargin;
            }

            if (yMargin > 0 && bMargin == 0)
            {
                bMargin = yMargin;
            }

            // Ignores Margin and Padding; this is the full outer rectangle used for flow layout of
            // siblings.
            return new XRect(Position.X + xMargin, Position.Y + yMargin, Size.Width - xMargin - rMargin, Size.Height - yMargin - bMargin);
        }

        /// <summary>
        /// Retorna um Rect do frame ignorando paddings (Padding) considerando as margens (Margin) e descontos de medidas, se informados.
        /// </summary>
        /// <param name="xMargin">Desconto de margem em X do frame, lado E</param>
        /// <param name="yMargin">Desconto de margem em Y do frame, topo</param>
        /// <param name="rMargin">Desconto de margem em X do frame, lado D</param>
        /// <param name="bMargin">Desconto de margem em Y do frame, inferior</param>
        /// <returns>Retorna um poligono com as especificações dos parametros</returns>
        public XRect BoxRect(double xMargin = 0, double yMargin = 0, double rMargin = 0, double bMargin = 0)
        {
            if (xMargin > 0 && rMargin == 0)
            {
                rMargin = xMargin;
            }

            if (yMargin > 0 && bMargin == 0)
            {
                bMargin = yMargin;
            }

            // Margin is read as left, top, right, bottom in X, Y, Width, Height. With Size 100x50,
            // Margin (2,3,4,5) and no insets the result is (2,3) sized 94x42.
            return new XRect(Position.X + Margin.X + xMargin, Position.Y + Margin.Y + yMargin, Size.Width - Margin.Width - Margin.X - rMargin - xMargin, Size.Height - Margin.Height - Margin.Y - yMargin - bMargin);
        }

        /// <summary>
        /// Retorna um Rect do frame utilizado considerando margens (Margin) e paddings (Padding), além de descontos de medidas.
        /// </summary>
        /// <param name="xMargin">Desconto de margem em X do frame, lado E</param>
        /// <param name="yMargin">Desconto de margem em Y do frame, topo</param>
        /// <param name="rMargin">Desconto de margem em X do frame, lado D</param>
        /// <param name="bMargin">Desconto de margem em Y do frame, inferior</param>
        /// <returns>Retorna um poligono com as especificações dos parametros</returns>
        public XRect ContentRect(double xMargin = 0, double yMargin = 0, double rMargin = 0, double bMargin = 0)
        {
            if (xMargin > 0 && rMargin == 0)
            {
                rMargin = xMargin;
            }
            if (yMargin > 0 && bMargin == 0)
            {
                bMargin = yMargin;
            }

            // Padding is subtracted inside Margin. Adding Padding (5,5,5,2) to the example above
            // gives (7,8) sized 84x35. Large insets can make width or height negative.
            return new XRect(Position.X + Margin.X + Padding.X + xMargin, Position.Y + Margin.Y + Padding.Y + yMargin, Size.Width - Padding.Width - Padding.X - Margin.Width - Margin.X - rMargin - xMargin, Size.Height - Padding.Height - Padding.Y - Margin.Height - Margin.Y - bMargin - yMargin);
        }

        /// <summary>
        /// Retorna um poligono de medidas considerando o margin e a medida da posição e tamanho do frame
        /// </summary>
        /// <param name="xMargin">X de margem da posição que será calculada</param>
        /// <param name="yMargin">Y de margem da posição que será calculada</param>
        /// <returns>Retorna um ponto no poligono com as especificações dos parametros</returns>
        public XPoint BoxPoint(double xMargin = 0, double yMargin = 0)
        {
            // Unlike BoxRect, the offsets here are not mirrored; they only move the point.
            return new XPoint(Position.X + Margin.X + xMargin, Position.Y + Margin.Y + yMargin);
        }

        /// <summary>
        /// Retorna um poligono de medidas considerando o margin, padding e a medida da posição e tamanho do frame
        /// </summary>
        /// <param name="xMargin">X de margem da posição que será calculada</param>
        /// <param name="yMargin">Y de margem da posição que será calculada</param>
        /// <returns>Retorna um ponto no poligono com as especificações dos parametros</returns>
        public XPoint ContentPoint(double xMargin = 0, double yMargin = 0)
        {
            return new XPoint(Position.X + Margin.X + Padding.X + xMargin, Position.Y + Margin.Y + Padding.Y + yMargin);
        }

        /// <summary>
        /// Adiciona um novo frame ao frame atual podendo informar o tamanho do frame.
        /// </summary>
        /// <param name="parent">Frame pai</param>
        /// <param name="width">Adiciona um novo frame ao frame atual, informando a largura</param>
        /// <param name="height">Adiciona um novo frame ao frame atual, informando a altura</param>
        /// <returns>Retorna um novo frame</returns>
        public static Frame AddToParent(Frame parent, double width, double height)
        {
            // The size must be set before AddFrame, because placement uses the child's width to
            // decide whether it fits on the current row.
            Frame frame = new Frame();
            frame.Size = new XSize(width, height);
            parent.AddFrame(frame);
            // The font is inherited after placement; placement does not depend on it.
            frame.Font = parent.Font;
            return frame;
        }

        /// <summary>
        /// Cria um novo frame no pdf
        /// </summary>
        public Frame()
        { }

        /// <summary>
        /// Cria um novo frame a partir de um poligono do Sharp
        /// </summary>
        /// <param name="rect">Parametros X e Y e Width e Height definem o tamanho do frame</param>
        public Frame(XRect rect)
        {
            Position = new XPoint(rect.X, rect.Y);
            Size = new XSize(rect.Width, rect.Height);
        }

        /// <summary>
        /// Cria um novo frame com base em um tamanho informado.
        /// </summary>
        /// <param name="size">Tamanho (largura, altura) de um novo frame</param>
        public Frame(XSize size)
        {
            Size = new XSize(size.Width, size.Height);
        }

        /// <summary>
        /// Cria um novo frame em com base em uma largura e altura específica, porém a posição será determinada pelo container que o agregar.
        /// </summary>
        /// <param name="width">Largura (width) do novo frame</param>
        /// <param name="height">Altura (height) do novo frame</param>
        public Frame(double width, double height)
        {
            Size = new XSize(width, height);
        }

        /// <summary>
        /// Cria um novo frame em uma posição X e Y específica.
        /// </summary>
        /// <param name="x">X que este novo frame será criado</param>
        /// <param name="y">Y que este novo frame será criado</param>
        /// <param name="width">Width (largura) deste novo frame</param>
        /// <param name="height">Height (Altura) deste novo frame</param>
        public Frame(double x, double y, double width, double height)
        {
            Position = new XPoint(x, y);
            Size = new XSize(width, height);
        }

        /// <summary>
        /// Adiciona este frame em um frame existente.
        /// </summary>
        /// <param name="parent">Frame pai</param>
        /// <param name="width">Width (largura) deste novo frame</param>
        /// <param name="height">Height (Altura) deste novo frame</param>
        public Frame(Frame parent, double width, double height)
        {
            Size = new XSize(width, height);
            // Registers this instance as the parent's LastFrame, so the next sibling is placed
            // relative to it.
            parent.AddFrame(this);
            Font = parent.Font;
        }

        /// <summary>
        /// Adiciona um novo frame ao frame atual informando a largura e altura.
        /// </summary>
        /// <param name="width">Adiciona um novo frame ao frame atual, informando a largura</param>
        /// <param name="height">Adiciona um novo frame ao frame atual, informando a altura</param>
        /// <returns>Retorna um novo frame</returns>
        public Frame AddFrame(double width, double height)
        {
            Frame frame = new Frame();
            frame.Size = new XSize(width, height);

            AddFrame(frame);

            return frame;
        }

        /// <summary>
        /// Adiciona um novo frame ao frame atual informando o tamanho
        /// </summary>
        /// <param name="size">Parametro do tipo XSize que representará o tamanho do novo frame</param>
        /// <returns>Retorna um novo frame</returns>
        public Frame AddFrame(XSize size)
        {
            Frame frame = new Frame();
            frame.Size = size;
            AddFrame(frame);
            return frame;
        }

        /// <summary>
        /// Adiciona um frame qualquer em um container.
        /// </summary>
        /// <param name="frame">Frame que será adicionado em um container</param>
        public Frame AddFrame(Frame frame)
        {
            SetUpFrame(frame);
            RowBottom = Math.Max(RowBottom, frame.Position.Y + frame.Size.Height);
            // LastFrame is updated only after positioning, so placement always compares against
            // the previous sibling.
            LastFrame = frame;
            return frame;
        }

        /// <summary>
        /// Metodo para adicionar frames em um container - utilizado no metodo AddFrame
        /// </summary>
        /// <param name="frame">Frame a ser adicionado</param>
        /// <param name="lastFrame">Ultimo frame setado no container</param>
        public void SetUpFrame(Frame frame, Frame lastFrame)
        {
            // Children flow left to right inside the parent's content area and wrap to a new row
            // when they would overflow.
            XRect content = this.ContentRect(0, 0, 0, 0);
            XPoint currentPoint = new XPoint(content.X, content.Y);
            XPoint nextLinePoint = new XPoint(content.X, content.Y);

            if (lastFrame != null)
            {
                XRect lastRect = lastFrame.TotalRect(0, 0, 0, 0);
                // The next slot starts right of the previous sibling's outer box plus the
                // horizontal spacing, on the same top line.
                currentPoint.X = (lastRect.X + lastRect.Width) + this.Spacing.Width;
                currentPoint.Y = lastRect.Y;
                nextLinePoint.X = content.X;
                // A wrapped row starts below the tallest frame in the row, not only below the
                // previous sibling, so mixed heights in one row do not overlap the next row.
                nextLinePoint.Y = Math.Max(lastRect.Y + lastRect.Height, RowBottom) + this.Spacing.Height;
            }
            // The 0.02 tolerance absorbs the rounding done by ScaleW. For example, two children of
            // ScaleW(50) must still fit on one row.
            if ((currentPoint.X + frame.TotalRect(0, 0, 0, 0).Width - (content.X + content.Width) <= 0.02))
            {
                frame.Position = new XPoint(currentPoint.X, currentPoint.Y);
            }
            else
            {
                // Overflow is not checked after wrapping, so a child wider than the content area
                // is still placed, starting at the left edge.
                frame.Position = new XPoint(content.X, nextLinePoint.Y);
            }
        }

        /// <summary>
        /// Metodo para adicionar frames em um container - utilizado no metodo AddFrame
        /// </summary>
        /// <param name="frame">Frame a ser adicionado</param>
        public void SetUpFrame(Frame frame)
        {
            this.SetUpFrame(frame, this.LastFrame);
        }

        /// <summary>
        /// Remove o ultimo frame adicionado na estrutura, útil para remontar a estrutura
        /// </summary>
        public void ResetFrames()
        {
            // After this call the next child is placed at the content origin again, for example to
            // start a new layout on the same page.
            LastFrame = null;
            RowBottom = 0;
        }

        /// <summary>
        /// Metodo para definir a Largura em Scale onde 100% é igual ao tamanho máximo da largura do container
        /// </summary>
        /// <param name="base100">Parametro para inidicar de 0 a 100% a largura (Width)</param>
        /// <returns>Retorna a largura (Width) em percentual.</returns>
        public double ScaleW(double base100)
        {
            // The result is reduced by the spacing share, so widths that sum to 100% fill the row
            // including gaps. With content 200 and spacing 10, ScaleW(50) gives 100 - 5 = 95, and
            // 95 + 10 + 95 = 200.
            var content = this.ContentRect();
            var percent = base100 / 100;
            // Rounding to 2 decimals is what makes the 0.02 tolerance in SetUpFrame necessary.
            return Math.Round((content.Width * percent) - (Spacing.Width * (1 - percent)), 2);
        }

        /// <summary>
        /// Metodo para definir a Altura em Scale onde 100% é igual ao tamanho máximo da altura do container
        /// </summary>
        /// <param name="base100">Parametro para inidicar de 0 a 100% a altura (Height)</param>
        /// <returns>Retorna a altura (Height) em percentual.</returns>
        public double ScaleH(double base100)
        {
            // The same spacing-aware formula as ScaleW, applied to the vertical axis.
            var content = this.ContentRect();
            var percent = base100 / 100;
            return Math.Round((content.Height * percent) - (Spacing.Height * (1 - percent)), 2);
        }

        /// <summary>
        /// Desenha um retangulo com base no tamanho Rect da classe.
        /// </summary>
        /// <param name="gfx">Parametro de Graphics da PdfSharp</param>
        /// <param name="border">Parametro que define o XPen, o qual determina as configurações de bordas, como largura, cor e padrão</param>
        public void DrawRectangle(XGraphics gfx, XPen border)
        {
            gfx.DrawRectangle(border, this.BoxRect());
        }

        /// <summary>
        /// Desenha um retangulo com base no tamanho Rect da classe e inclui um texto do lado esquerdo acima.
        /// </summary>
        /// <param name="gfx">Parametro de Graphics da PdfSharp</param>
        /// <param name="border">Parametro que define o XPen, o qual determina as configurações de bordas, como largura, cor e padrão</param>
        /// <param name="title">Parametro que define o texto que será exibido</param>
        /// <param name="font">Parametro que define o XFont que será exibido</param>
        public void DrawRectangle(XGraphics gfx, XPen border, string title, XFont font)
        {
            var box = this.BoxRect();
            // The padding spaces widen the white patch so the border line does not touch the title
            // text.
            var text = " " + title + " ";
            gfx.DrawRectangle(border, box);
            var tSize = gfx.MeasureString(text, font);
            // A white fill over the top border line makes the title look set into the frame. It
            // must be drawn after the border and before the text.
            gfx.DrawRectangle(XBrushes.White, new XRect(box.X + 5, box.Y - tSize.Height / 2 + 2, tSize.Width, tSize.Height));
            gfx.DrawString(text, font, XBrushes.Black, new XPoint(box.X + 5, box.Y - tSize.Height / 2), XStringFormats.TopLeft);
        }

        /// <summary>
        /// Desenha um texto dentro da área de conteúdo do frame.
        /// </summary>
        /// <param name="gfx">XGraphics do PDFSharp</param>
        /// <param name="text">Texto a ser desenhado</param>
        /// <param name="font">Fonte do texto</param>
        /// <param name="format">Alinhamento do texto</param>
        public void DrawText(XGraphics gfx, string text, XFont font, XStringFormat format)
        {
            // The text is placed and aligned within the content rectangle by the given format; it
            // is not wrapped.
            gfx.DrawString(text, font, XBrushes.Black, this.ContentRect(), format);
        }

        public void Dispose()
        {
            
        }
    }
}
