// The native "Canny.dll" that CannyCs.cs calls. Both functions work in place on 24-bit rows
// (blue, green, red), `stride` bytes apart, and leave black edges on white.
#include <cmath>
#include <vector>

typedef unsigned char byte;

// Gaussian smoothing along the rows, or along the columns; borders are clamped.
static void Smooth(std::vector<float>& img, int w, int h, float sigma, bool columns)
{
	int radius = (int)std::ceil(3 * sigma);
	std::vector<float> kernel(2 * radius + 1), out(img.size());
	float sum = 0;
	for(int k = -radius; k <= radius; k++) sum += kernel[k + radius] = std::exp(-k * k / (2 * sigma * sigma));
	for(int y = 0; y < h; y++)
		for(int x = 0; x < w; x++)
		{
			float v = 0;
			for(int k = -radius; k <= radius; k++)
			{
				int xx = columns ? x : std::min(std::max(x + k, 0), w - 1);
				int yy = columns ? std::min(std::max(y + k, 0), h - 1) : y;
				v += kernel[k + radius] * img[yy * w + xx];
			}
			out[y * w + x] = v / sum;
		}
	img.swap(out);
}

static int Run(byte* scan, const byte* scanPrev, int w, int h, int stride, float lowThresh, float highThresh, float sigma)
{
	std::vector<float> grey(w * h), mag(w * h, 0);
	std::vector<int> dir(w * h, 0);
	for(int y = 0; y < h; y++)
		for(int x = 0; x < w; x++)
		{
			byte* p = scan + y * stride + 3 * x;
			grey[y * w + x] = 0.114f * p[0] + 0.587f * p[1] + 0.299f * p[2];
		}
	if(sigma > 0)
	{
		Smooth(grey, w, h, sigma, false);
		Smooth(grey, w, h, sigma, true);
	}
	// Sobel sums on clamped neighbours; the direction is kept in four steps of 45 degrees.
	for(int y = 0; y < h; y++)
		for(int x = 0; x < w; x++)
		{
			float n[3][3];
			for(int j = -1; j <= 1; j++)
				for(int i = -1; i <= 1; i++)
					n[j + 1][i + 1] = grey[std::min(std::max(y + j, 0), h - 1) * w + std::min(std::max(x + i, 0), w - 1)];
			float gx = n[0][2] + 2 * n[1][2] + n[2][2] - n[0][0] - 2 * n[1][0] - n[2][0];
			float gy = n[2][0] + 2 * n[2][1] + n[2][2] - n[0][0] - 2 * n[0][1] - n[0][2];
			mag[y * w + x] = std::sqrt(gx * gx + gy * gy);
			float angle = std::atan2(gy, gx) * 180 / 3.14159265f;
			if(angle < 0) angle += 180;
			dir[y * w + x] = (int)((angle + 22.5f) / 45) % 4;
		}
	// Non-maximum suppression: a pixel stays a candidate when no neighbour along its gradient
	// is larger. 0 = none, 1 = candidate (at or above lowThresh), 2 = edge.
	static const int dx[4] = {1, 1, 0, -1}, dy[4] = {0, 1, 1, 1};
	std::vector<byte> state(w * h, 0);
	std::vector<int> stack;
	for(int y = 0; y < h; y++)
		for(int x = 0; x < w; x++)
		{
			int i = y * w + x, d = dir[i];
			float m = mag[i];
			int x1 = x + dx[d], y1 = y + dy[d], x2 = x - dx[d], y2 = y - dy[d];
			float m1 = (x1 >= 0 && x1 < w && y1 >= 0 && y1 < h) ? mag[y1 * w + x1] : 0;
			float m2 = (x2 >= 0 && x2 < w && y2 >= 0 && y2 < h) ? mag[y2 * w + x2] : 0;
			if(m < lowThresh || m < m1 || m <= m2) continue;
			state[i] = 1;
			const byte* pp = scanPrev ? scanPrev + y * stride + 3 * x : 0;
			if(m >= highThresh || (pp && pp[0] + pp[1] + pp[2] < 384))
			{
				state[i] = 2;
				stack.push_back(i);
			}
		}
	// Hysteresis: candidates that touch an edge become edges, followed through.
	while(!stack.empty())
	{
		int i = stack.back(), x = i % w, y = i / w;
		stack.pop_back();
		for(int j = -1; j <= 1; j++)
			for(int k = -1; k <= 1; k++)
			{
				int xx = x + k, yy = y + j;
				if(xx < 0 || xx >= w || yy < 0 || yy >= h || state[yy * w + xx] != 1) continue;
				state[yy * w + xx] = 2;
				stack.push_back(yy * w + xx);
			}
	}
	int edges = 0;
	for(int y = 0; y < h; y++)
		for(int x = 0; x < w; x++)
		{
			byte v = state[y * w + x] == 2 ? 0 : 255;
			edges += v == 0;
			byte* p = scan + y * stride + 3 * x;
			p[0] = p[1] = p[2] = v;
		}
	return edges;
}

extern "C" int Canny(byte* scan, int width, int height, int stride, float lowThresh, float highThresh, float sigma)
{
	return Run(scan, 0, width, height, stride, lowThresh, highThresh, sigma);
}

extern "C" int CannyMove(byte* scan, byte* scanPrev, int width, int height, int stride, float lowThresh, float highThresh, float sigma)
{
	return Run(scan, scanPrev, width, height, stride, lowThresh, highThresh, sigma);
}
