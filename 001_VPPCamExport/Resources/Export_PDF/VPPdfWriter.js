// PDF writer of the plug-ins' export pages (CamExportPDF.html, PdfReport.html). The pages run in
// WPF's WebBrowser (Internet Explorer), so this is plain ES3 and needs no library: it writes a
// PDF 1.4 with the standard Helvetica fonts, and embeds PNG (decoded here, alpha as a soft mask)
// and uncompressed BMP images given as data URLs with their samples deflated as the image
// compression option says, and JPEG images as they are.
// Positions and sizes are in millimetres from the page's top left corner. At its end stand the
// functions through which both plug-ins hand their values to their page.
var VPPdf = (function () {
  var B64 = 'ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/';
  var PT = 72 / 25.4;
  var FORMATS = { a4: [210, 297], a3: [297, 420] };

  function newBytes(n) {
    if (typeof Uint8Array != 'undefined') return new Uint8Array(n);
    var a = new Array(n);
    for (var i = 0; i < n; i++) a[i] = 0;
    return a;
  }

  function base64Decode(s) {
    s = s.replace(/[^A-Za-z0-9+\/]/g, '');
    var out = newBytes(Math.floor(s.length * 3 / 4)), o = 0, buf = 0, bits = 0;
    for (var i = 0; i < s.length; i++) {
      buf = (buf << 6) | B64.indexOf(s.charAt(i));
      bits += 6;
      if (bits >= 8) { bits -= 8; out[o++] = (buf >> bits) & 255; }
    }
    return out;
  }

  // bin: a string of char codes 0..255.
  function base64Encode(bin) {
    var out = [], i, n;
    for (i = 0; i + 2 < bin.length; i += 3) {
      n = (bin.charCodeAt(i) << 16) | (bin.charCodeAt(i + 1) << 8) | bin.charCodeAt(i + 2);
      out.push(B64.charAt(n >> 18) + B64.charAt((n >> 12) & 63) + B64.charAt((n >> 6) & 63) + B64.charAt(n & 63));
    }
    if (bin.length - i == 1) {
      n = bin.charCodeAt(i) << 16;
      out.push(B64.charAt(n >> 18) + B64.charAt((n >> 12) & 63) + '==');
    } else if (bin.length - i == 2) {
      n = (bin.charCodeAt(i) << 16) | (bin.charCodeAt(i + 1) << 8);
      out.push(B64.charAt(n >> 18) + B64.charAt((n >> 12) & 63) + B64.charAt((n >> 6) & 63) + '=');
    }
    return out.join('');
  }

  function bytesToBin(a, start, end) {
    var out = [];
    for (var i = start; i < end; i += 4096) {
      var part = [];
      for (var j = i; j < Math.min(end, i + 4096); j++) part.push(a[j]);
      out.push(String.fromCharCode.apply(null, part));
    }
    return out.join('');
  }

  // RFC 1951 inflate of the zlib stream in src (its 2-byte header is skipped).
  var LBASE = [3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258];
  var LEXT = [0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0];
  var DBASE = [1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577];
  var DEXT = [0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13];
  var ORDER = [16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15];

  function huffman(lengths, n) {
    var counts = [], offs = [], syms = [], i;
    for (i = 0; i < 16; i++) counts[i] = 0;
    for (i = 0; i < n; i++) counts[lengths[i] || 0]++;
    counts[0] = 0;
    offs[1] = 0;
    for (i = 1; i < 15; i++) offs[i + 1] = offs[i] + counts[i];
    for (i = 0; i < n; i++) if (lengths[i]) syms[offs[lengths[i]]++] = i;
    return { counts: counts, syms: syms };
  }

  function inflate(src) {
    var p = 2, bitBuf = 0, bitCnt = 0, out = [], last, type, i;
    function bits(n) {
      while (bitCnt < n) {
        if (p >= src.length) throw new Error('inflate: unexpected end of data');
        bitBuf |= src[p++] << bitCnt; bitCnt += 8;
      }
      var v = bitBuf & ((1 << n) - 1);
      bitBuf >>>= n; bitCnt -= n;
      return v;
    }
    function decode(h) {
      var code = 0, first = 0, index = 0;
      for (var len = 1; len < 16; len++) {
        code |= bits(1);
        var count = h.counts[len];
        if (code - count < first) return h.syms[index + (code - first)];
        index += count; first += count;
        first <<= 1; code <<= 1;
      }
      throw new Error('inflate: bad code');
    }
    do {
      last = bits(1);
      type = bits(2);
      if (type == 0) {
        bitBuf = 0; bitCnt = 0;
        var len = src[p] | (src[p + 1] << 8);
        p += 4;
        for (i = 0; i < len; i++) out.push(src[p++]);
      } else if (type == 1 || type == 2) {
        var lengths = [], lencode, distcode;
        if (type == 1) {
          for (i = 0; i < 288; i++) lengths[i] = i < 144 ? 8 : (i < 256 ? 9 : (i < 280 ? 7 : 8));
          lencode = huffman(lengths, 288);
          lengths = [];
          for (i = 0; i < 30; i++) lengths[i] = 5;
          distcode = huffman(lengths, 30);
        } else {
          var nlen = bits(5) + 257, ndist = bits(5) + 1, ncode = bits(4) + 4;
          for (i = 0; i < 19; i++) lengths[i] = 0;
          for (i = 0; i < ncode; i++) lengths[ORDER[i]] = bits(3);
          var clcode = huffman(lengths, 19), idx = 0;
          lengths = [];
          while (idx < nlen + ndist) {
            var sym = decode(clcode);
            if (sym < 16) { lengths[idx++] = sym; continue; }
            var val = 0, rep;
            if (sym == 16) { val = lengths[idx - 1]; rep = 3 + bits(2); }
            else if (sym == 17) rep = 3 + bits(3);
            else rep = 11 + bits(7);
            while (rep--) lengths[idx++] = val;
          }
          lencode = huffman(lengths, nlen);
          distcode = huffman(lengths.slice(nlen), ndist);
        }
        for (;;) {
          var s = decode(lencode);
          if (s < 256) { out.push(s); continue; }
          if (s == 256) break;
          s -= 257;
          var n = LBASE[s] + bits(LEXT[s]);
          var d = decode(distcode);
          var from = out.length - (DBASE[d] + bits(DEXT[d]));
          for (i = 0; i < n; i++) out.push(out[from + i]);
        }
      } else {
        throw new Error('inflate: bad block type');
      }
    } while (!last);
    return out;
  }

  function copy(a, start, end) {
    var out = [];
    for (var i = start; i < end; i++) out.push(a[i]);
    return out;
  }

  function u32(a, i) { return ((a[i] << 24) | (a[i + 1] << 16) | (a[i + 2] << 8) | a[i + 3]) >>> 0; }

  // Returns { w, h, rgb, alpha } with 8 bits a sample; alpha is null for an opaque image.
  function decodePng(a) {
    var i = 8, w, h, depth, ctype, interlace, plte = null, trns = null, idat = [];
    while (i < a.length) {
      var len = u32(a, i), type = bytesToBin(a, i + 4, i + 8), d = i + 8;
      if (type == 'IHDR') { w = u32(a, d); h = u32(a, d + 4); depth = a[d + 8]; ctype = a[d + 9]; interlace = a[d + 12]; }
      else if (type == 'PLTE') plte = copy(a, d, d + len);
      else if (type == 'tRNS') trns = copy(a, d, d + len);
      else if (type == 'IDAT') idat = idat.concat(copy(a, d, d + len));
      else if (type == 'IEND') break;
      i = d + len + 4;
    }
    if (interlace) throw new Error('PNG: interlaced images are not supported');
    var chans = { 0: 1, 2: 3, 3: 1, 4: 2, 6: 4 }[ctype];
    var bpp = Math.max(1, chans * depth / 8), stride = Math.ceil(w * chans * depth / 8);
    var raw = inflate(idat), cur = newBytes(stride), prev = newBytes(stride);
    var rgb = newBytes(w * h * 3), alpha = newBytes(w * h), opaque = true, r = 0;
    for (var y = 0; y < h; y++) {
      var f = raw[r++], x;
      for (x = 0; x < stride; x++) {
        var left = x >= bpp ? cur[x - bpp] : 0, up = prev[x], ul = x >= bpp ? prev[x - bpp] : 0, v = raw[r++];
        if (f == 1) v += left;
        else if (f == 2) v += up;
        else if (f == 3) v += (left + up) >> 1;
        else if (f == 4) {
          var pp = left + up - ul, pa = Math.abs(pp - left), pb = Math.abs(pp - up), pc = Math.abs(pp - ul);
          v += (pa <= pb && pa <= pc) ? left : (pb <= pc ? up : ul);
        }
        cur[x] = v & 255;
      }
      for (x = 0; x < w; x++) {
        var o = y * w + x, smp = [];
        for (var c = 0; c < chans; c++) {
          if (depth == 8) smp[c] = cur[x * chans + c];
          else if (depth == 16) smp[c] = cur[(x * chans + c) * 2];
          else {
            var bit = x * depth, mask = (1 << depth) - 1;
            var sv = (cur[bit >> 3] >> (8 - depth - (bit & 7))) & mask;
            smp[c] = ctype == 3 ? sv : Math.round(sv * 255 / mask);
          }
        }
        var red, green, blue, al = 255;
        if (ctype == 3) {
          red = plte[smp[0] * 3]; green = plte[smp[0] * 3 + 1]; blue = plte[smp[0] * 3 + 2];
          if (trns && smp[0] < trns.length) al = trns[smp[0]];
        } else if (ctype == 0 || ctype == 4) {
          red = green = blue = smp[0];
          if (ctype == 4) al = smp[1];
        } else {
          red = smp[0]; green = smp[1]; blue = smp[2];
          if (ctype == 6) al = smp[3];
        }
        rgb[o * 3] = red; rgb[o * 3 + 1] = green; rgb[o * 3 + 2] = blue;
        alpha[o] = al;
        if (al != 255) opaque = false;
      }
      var t = prev; prev = cur; cur = t;
    }
    return { w: w, h: h, rgb: rgb, alpha: opaque ? null : alpha };
  }

  function decodeBmp(a) {
    var off = a[10] | (a[11] << 8) | (a[12] << 16), w = a[18] | (a[19] << 8) | (a[20] << 16);
    var h = a[22] | (a[23] << 8) | (a[24] << 16) | (a[25] << 24), bits = a[28], topDown = h < 0;
    if (topDown) h = -h;
    if ((bits != 24 && bits != 32) || (a[30] != 0 && a[30] != 3)) throw new Error('BMP: only uncompressed 24/32-bit images are supported');
    var stride = Math.ceil(w * bits / 32) * 4, rgb = newBytes(w * h * 3);
    for (var y = 0; y < h; y++) {
      var row = off + (topDown ? y : h - 1 - y) * stride;
      for (var x = 0; x < w; x++) {
        var s = row + x * bits / 8, o = (y * w + x) * 3;
        rgb[o] = a[s + 2]; rgb[o + 1] = a[s + 1]; rgb[o + 2] = a[s];
      }
    }
    return { w: w, h: h, rgb: rgb, alpha: null };
  }

  function jpegInfo(a) {
    var i = 2;
    while (i < a.length) {
      var m = a[i + 1];
      if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
        return { h: (a[i + 5] << 8) | a[i + 6], w: (a[i + 7] << 8) | a[i + 8], comps: a[i + 9] };
      i += 2 + ((a[i + 2] << 8) | a[i + 3]);
    }
    throw new Error('JPEG: no frame header');
  }

  // The zlib stream (RFC 1950/1951, one block of the fixed Huffman codes) of a byte array, as a
  // binary string. Each place looks for the longest repeat among the last 8, 64 or 512 places
  // (level 1, 2, 3) that began with the same 3 bytes: a higher level gives less and takes longer.
  function deflate(a, level) {
    var out = [0x78, 0x9C], buf = 0, cnt = 0, n = a.length, chain = [0, 8, 64, 512][level];
    var head = {}, prev = [], i = 0, k;
    function put(v, len) {
      buf |= v << cnt; cnt += len;
      while (cnt >= 8) { out.push(buf & 255); buf >>>= 8; cnt -= 8; }
    }
    // Huffman codes are packed from their highest bit.
    function code(c, len) {
      for (var r = 0, b = 0; b < len; b++) { r = (r << 1) | (c & 1); c >>= 1; }
      put(r, len);
    }
    function symbol(s) {
      if (s < 144) code(0x30 + s, 8);
      else if (s < 256) code(0x190 + s - 144, 9);
      else if (s < 280) code(s - 256, 7);
      else code(0xC0 + s - 280, 8);
    }
    function find(base, v) { var s = base.length - 1; while (base[s] > v) s--; return s; }
    function key(p) { return (a[p] << 16) | (a[p + 1] << 8) | a[p + 2]; }
    function insert(p) { if (p + 2 < n) { var h = key(p); prev[p & 32767] = head[h]; head[h] = p; } }
    put(1, 1); put(1, 2); // the one and last block, fixed codes
    while (i < n) {
      var best = 0, dist = 0;
      if (i + 2 < n) {
        for (var c = head[key(i)], tries = chain; c !== undefined && i - c <= 32768 && tries-- > 0; c = prev[c & 32767]) {
          var l = 0;
          while (l < 258 && i + l < n && a[c + l] == a[i + l]) l++;
          if (l > best) { best = l; dist = i - c; if (l == 258) break; }
        }
      }
      if (best >= 3) {
        var ls = find(LBASE, best), ds = find(DBASE, dist);
        symbol(257 + ls); put(best - LBASE[ls], LEXT[ls]);
        code(ds, 5); put(dist - DBASE[ds], DEXT[ds]);
        for (k = 0; k < best; k++) insert(i + k);
        i += best;
      } else {
        symbol(a[i]); insert(i); i++;
      }
    }
    symbol(256);
    if (cnt > 0) out.push(buf & 255);
    var s1 = 1, s2 = 0;
    for (k = 0; k < n; k++) { s1 = (s1 + a[k]) % 65521; s2 = (s2 + s1) % 65521; }
    out.push(s2 >> 8, s2 & 255, s1 >> 8, s1 & 255);
    return bytesToBin(out, 0, out.length);
  }

  // Text as a PDF string in WinAnsiEncoding; characters it lacks become '?'.
  function pdfString(text) {
    var out = [];
    text = String(text);
    for (var i = 0; i < text.length; i++) {
      var c = text.charCodeAt(i), ch = text.charAt(i);
      if (c == 0x20AC) ch = String.fromCharCode(128);
      else if (c > 255 || (c < 32 && c != 9) || (c > 126 && c < 160)) ch = '?';
      if (ch == '(' || ch == ')' || ch == '\\') ch = '\\' + ch;
      out.push(ch);
    }
    return '(' + out.join('') + ')';
  }

  function num(v) { return (Math.round(v * 100) / 100).toString(); }

  function Page(doc, format) {
    var size = typeof format == 'string' ? (FORMATS[format.toLowerCase()] || FORMATS.a4) : format;
    this.doc = doc; this.width = size[0]; this.height = size[1]; this.ops = []; this.xobjects = {};
  }

  Page.prototype.y = function (mm) { return (this.height - mm) * PT; };

  // Draws text with its baseline at y; color is [r, g, b] in 0..255.
  Page.prototype.text = function (x, y, text, size, bold, color) {
    if (text === null || typeof text == 'undefined' || text === '') return;
    var c = color || [0, 0, 0];
    this.ops.push('BT ' + num(c[0] / 255) + ' ' + num(c[1] / 255) + ' ' + num(c[2] / 255) + ' rg /' + (bold ? 'F2' : 'F1') + ' ' +
                  num(size || 10) + ' Tf ' + num(x * PT) + ' ' + num(this.y(y)) + ' Td ' + pdfString(text) + ' Tj ET');
  };

  Page.prototype.rect = function (x, y, w, h, color, fill) {
    var c = color || [0, 0, 0], col = num(c[0] / 255) + ' ' + num(c[1] / 255) + ' ' + num(c[2] / 255);
    this.ops.push((fill ? col + ' rg ' : col + ' RG 0.5 w ') + num(x * PT) + ' ' + num(this.y(y + h)) + ' ' + num(w * PT) + ' ' + num(h * PT) + (fill ? ' re f' : ' re S'));
  };

  // Draws the image of a data URL into the box; returns false if the image can't be read.
  Page.prototype.image = function (dataUrl, x, y, w, h) {
    var name = this.doc.image(dataUrl);
    if (!name) return false;
    this.xobjects[name] = this.doc.images[name];
    this.ops.push('q ' + num(w * PT) + ' 0 0 ' + num(h * PT) + ' ' + num(x * PT) + ' ' + num(this.y(y + h)) + ' cm /' + name + ' Do Q');
    return true;
  };

  // compression: the level of the image samples, 0 (stored as they are) to 3.
  function Document(compression) {
    this.compression = Math.max(0, Math.min(3, parseInt(compression, 10) || 0));
    this.objects = [];
    this.pages = [];
    this.images = {};
    this.imageUrls = [];
    this.add('<< /Type /Catalog /Pages 2 0 R >>');
    this.add('');
    this.add('<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>');
    this.add('<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>');
  }

  Document.prototype.add = function (body) { this.objects.push(body); return this.objects.length; };

  Document.prototype.stream = function (dict, data) {
    return this.add('<< ' + dict + ' /Length ' + data.length + ' >>\nstream\n' + data + '\nendstream');
  };

  // An image's samples as an image stream, deflated at the document's level.
  Document.prototype.imageStream = function (dict, bytes) {
    var level = this.compression;
    return this.stream(dict + (level ? ' /Filter /FlateDecode' : ''), level ? deflate(bytes, level) : bytesToBin(bytes, 0, bytes.length));
  };

  Document.prototype.addPage = function (format) {
    var page = new Page(this, format);
    this.pages.push(page);
    return page;
  };

  // Adds the image of a data URL once and returns its resource name, or null.
  Document.prototype.image = function (dataUrl) {
    for (var i = 0; i < this.imageUrls.length; i++) {
      if (this.imageUrls[i].url === dataUrl) return this.imageUrls[i].name;
    }
    var name = null;
    try {
      var m = /^data:image\/([a-z]+);base64,(.*)$/.exec(String(dataUrl));
      if (!m) return null;
      var bytes = base64Decode(m[2]), obj;
      if (m[1] == 'jpg' || m[1] == 'jpeg') {
        var info = jpegInfo(bytes);
        obj = this.stream('/Type /XObject /Subtype /Image /Width ' + info.w + ' /Height ' + info.h + ' /ColorSpace /' +
                          (info.comps == 1 ? 'DeviceGray' : (info.comps == 4 ? 'DeviceCMYK' : 'DeviceRGB')) +
                          ' /BitsPerComponent 8 /Filter /DCTDecode', bytesToBin(bytes, 0, bytes.length));
      } else {
        var img = m[1] == 'png' ? decodePng(bytes) : (m[1] == 'bmp' ? decodeBmp(bytes) : null);
        if (!img) return null;
        var mask = '';
        if (img.alpha) {
          mask = ' /SMask ' + this.imageStream('/Type /XObject /Subtype /Image /Width ' + img.w + ' /Height ' + img.h +
                                               ' /ColorSpace /DeviceGray /BitsPerComponent 8', img.alpha) + ' 0 R';
        }
        obj = this.imageStream('/Type /XObject /Subtype /Image /Width ' + img.w + ' /Height ' + img.h +
                               ' /ColorSpace /DeviceRGB /BitsPerComponent 8' + mask, img.rgb);
      }
      name = 'Im' + obj;
      this.images[name] = obj;
      this.imageUrls.push({ url: dataUrl, name: name });
    } catch (e) {
      name = null;
    }
    return name;
  };

  // The whole document as a data URL "data:application/pdf;base64,...".
  Document.prototype.toDataUrl = function () {
    var kids = [], i;
    for (i = 0; i < this.pages.length; i++) {
      var page = this.pages[i], xo = [];
      for (var n in page.xobjects) xo.push('/' + n + ' ' + page.xobjects[n] + ' 0 R');
      var content = this.stream('', page.ops.join('\n'));
      kids.push(this.add('<< /Type /Page /Parent 2 0 R /MediaBox [0 0 ' + num(page.width * PT) + ' ' + num(page.height * PT) + '] ' +
                         '/Resources << /Font << /F1 3 0 R /F2 4 0 R >> /XObject << ' + xo.join(' ') + ' >> >> /Contents ' + content + ' 0 R >>') + ' 0 R');
    }
    this.objects[1] = '<< /Type /Pages /Kids [' + kids.join(' ') + '] /Count ' + kids.length + ' >>';
    var out = ['%PDF-1.4\n%\xE2\xE3\xCF\xD3\n'], offsets = [], pos = out[0].length;
    for (i = 0; i < this.objects.length; i++) {
      var obj = (i + 1) + ' 0 obj\n' + this.objects[i] + '\nendobj\n';
      offsets.push(pos);
      out.push(obj);
      pos += obj.length;
    }
    var xref = ['xref\n0 ' + (this.objects.length + 1) + '\n0000000000 65535 f \n'];
    for (i = 0; i < offsets.length; i++) xref.push(('000000000' + offsets[i]).slice(-10) + ' 00000 n \n');
    out.push(xref.join(''));
    out.push('trailer\n<< /Size ' + (this.objects.length + 1) + ' /Root 1 0 R >>\nstartxref\n' + pos + '\n%%EOF\n');
    return 'data:application/pdf;base64,' + base64Encode(out.join(''));
  };

  return { Document: Document, MM_PER_PX: 25.4 / 96 };
})();

// What CamExportScreen and PdfOptionsScreen call on their page through InvokeScript: a script
// variable (the names set are kept in DynamicVariables, so a page can clear them), the content of
// an element, the values of a page (in PageInfos by page id; PageOrder holds the ids in the
// order they first came) and the image compression the pages build their document with.
var DynamicVariables = [], PageInfos = {}, PageOrder = [];

// PdfReport's ImageCompressionModePDF: 0 NONE, 1 FAST, 2 MEDIUM, 3 SLOW (CamExport gives 2).
var ImageCompression = 1;

function setImageCompression(level) { ImageCompression = level; }

// Strings arrive in single quotes (they were once evaluated as script literals).
function SetDynamicVariableFromExternal(name, value) {
  if (typeof value == 'string' && value.length >= 2 && value.charAt(0) == "'" && value.charAt(value.length - 1) == "'") {
    value = value.substring(1, value.length - 1);
  }
  window[name] = value;
  DynamicVariables.push(name);
  return true;
}

function SetInnerHtmlById(id, html) {
  var elem = document.getElementById(id);
  if (!elem) return false;
  elem.innerHTML = html;
  return true;
}

// SetPageInfos(pageId, key1, value1, key2, value2, ...)
function SetPageInfos(pageId) {
  var info = {};
  for (var i = 1; i + 1 < arguments.length; i += 2) info[arguments[i]] = arguments[i + 1];
  if (!PageInfos[pageId]) PageOrder.push(pageId);
  PageInfos[pageId] = info;
  return true;
}
