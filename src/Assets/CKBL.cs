/*
 * Serializes a tree of ACL nodes into one byte buffer held in an AStream, then reads, searches and
 * edits that buffer in place by byte offset. Write lays the nodes out depth-first. Each node is a
 * state byte of flags, then the fields those flags announce, then its children back to back. The
 * whole buffer ends with one mode byte that selects which of five layouts (255, 254, 253, 194, 10)
 * every node uses. Readers start at a node offset and decode the same flags, while SkipAttr and
 * Skip measure a node or subtree so other methods can hop to siblings. Insert, Add, Delete and the
 * Rewrite methods splice bytes and patch count, length and state fields, so offsets taken earlier
 * may shift, and every method moves the one shared stream Position.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text;
//CKBL类。实现了把一个ACL对象结构全部化为一个字节数组，主要作序列化，硬盘、网络传输等用。
//构造函数可从ACL与mode构造，也可从AStream或从硬盘、网络传输得到的字节数组直接构造。
//实例成员变量 Tag 用于一时存储对象信息
//void Dispose()		使类具有Using语句功能
//long Length();		字节长度
//byte[] ToCKB();		转换成字节数组
//ACL Read(long pos);		读取数组指定位置的一个ACL对象
//void RewriteCb(long pos, byte[] b)	对数组中指定位置处AC字节属性b作修改
public sealed class CKBL : IDisposable {
    /// <summary>
    /// Free slot for caller data; nothing in this class reads or writes it.
    /// </summary>
    public object Tag;
    /// <summary>
    /// Layout selector that every read, skip and write branch switches on; each constructor
    /// overwrites this default, either with its argument or with the stream's last byte.
    /// </summary>
    byte mode = 255;//默认模式为将带属性节点ACL转为字节数组的传统法255
    /// <summary>
    /// Holds the serialized nodes followed by the single trailing mode byte. Every method reads and
    /// moves its shared Position, so calls on one CKBL must not interleave.
    /// </summary>
    AStream As = new AStream();//数组结果存储器

    #region 构造函数
    //构造一个空的CKBL对象
    public CKBL(byte mode){
        // Holds no node yet, only the mode byte, so Length() is 1 and GetMode already works on the
        // buffer.
        this.mode = mode;//设置序列化模式
        As.WriteByte(mode); //mode存储在最后一个字节
    }
    /// <summary>
    /// The tree is written depth-first before the mode byte is appended, so the mode ends up last,
    /// where GetMode looks for it. Write also stamps each node's p with its offset.
    /// </summary>
    public CKBL(ACL Croot, byte mode){
        this.mode = mode;//设置序列化模式
        Write(Croot);//写中介数据
        As.WriteByte(mode); //mode存储在最后一个字节
    }
    //构造一个共享内存的CKBL对象，pos按0开始
    public CKBL(AStream As){
        // The given stream is kept by reference, not copied: changes made through this object
        // appear in the caller's stream, and Dispose here disposes it. The stream must already end
        // in a mode byte, and an empty one makes GetMode throw.
        if (As == null){
            throw new Exception("E5");
        }
        this.As = As;
        mode = GetMode();//最后一个字节为mode
    }
    /// <summary>
    /// GetMode reads the mode from the stream's old last byte before Clear runs, so the stream must
    /// be nonempty. The tree is then written in that same mode, replacing all prior content, and
    /// the mode byte is appended again.
    /// </summary>
    public CKBL(ACL Croot, AStream As){
        if (As == null){
            throw new Exception("E6");
        }
        this.As = As;
        mode = GetMode();//最后一个字节为mode
        this.As.Clear();//默认先清空数组流
        Write(Croot);//写中介数据
        this.As.WriteByte(mode); //mode存储在最后一个字节
    }
    //使用字节数组作为参数的CKBL构造函数，pos按0开始
    public CKBL(byte[] ba){
        // Null throws here; an empty array instead fails later in GetMode.
        if (ba == null){
            throw new Exception("E7");
        }
        // The array's last element is taken as the mode, which is how ToCKB output ends.
        As = new AStream(ba);
        mode = GetMode();//最后一个字节为mode
    }
    #endregion
    #region 公有方法
    /// <summary>
    /// Includes the trailing mode byte, so a buffer built from a tree is one byte longer than its
    /// nodes.
    /// </summary>
    public long Length(){
        return As.Length;
    }
    //把CKBL对象转换为字节数组，对象的数据不删除
    public byte[] ToCKB(){
        // Returns the whole buffer, mode byte included, which the byte[] constructor and FromCKB
        // can read back.
        return As.ToArray();        
    }
    //把当前对象的数据从指定位置转换为字节数组，对象的数据不删除
    public byte[] ToCKB(long pos){
        // Skip leaves Position just past the subtree at pos, so the difference is that subtree's
        // size. Appending the mode byte turns the slice into a standalone buffer whose root starts
        // at 0. Example: a 12-byte child subtree at offset 30 yields 13 bytes.
        Skip(pos);
        long length = As.Position - pos;
        As.Position = pos;
        List<byte> Lb = new List<byte>(As.Read(length));
        Lb.Add(GetMode());
        return Lb.ToArray();
    }
    //把CKBL对象转换为ACL，对象的数据不删除
    public ACL ToAC(){
        // Offset 0 is the root, because Write starts the root at the start of the buffer.
        return Read(0);
    }
    //把CKB格式的字节数组转换为ACL，字节数组的数据不删除
    public static ACL FromCKB(byte[] ba){
        // Null input returns null here rather than throwing as the byte[] constructor does.
        if (ba == null){
            return null;
        }
        CKBL ckb = new CKBL(ba);
        return ckb.Read(0);
    }
    //读取数组指定位置的一个ACL对象，包含它的子
    public ACL Read(long pos){
        // Rebuilds the node at pos and, recursively, its whole subtree, leaving Position right
        // after that subtree. Each returned node's p is its byte offset, which the positional
        // methods below accept. An unknown mode throws.
        As.Position = pos; //移动位置
        ACL C = new ACL();
        C.p = pos;
        if (mode == 255){
            // Layout 255: state bits 0-1 give the size of text's length field (01 one byte, 10
            // two, 11 four, 00 no text). Bits 2-5 flag t, n, k and l, each with a one-byte length,
            // and bits 6-7 size b's length field the same way as text. Example: state 0x45 means
            // one-byte text length, t present and one-byte b length.
            byte state = As.ReadByte();
            // In 255 the count byte is always present and is the plain child count, 0 to 255.
            byte CountChild = As.ReadByte(); //子数量
            if ((state & 3) == 1){//01 text长度1字节
                C.text = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            else if ((state & 3) == 2){//10 text长度2字节
                C.text = Encoding.UTF8.GetString(As.Read(As.ReadUInt16()));
            }
            else if ((state & 3) == 3){//11 text长度4字节
                C.text = Encoding.UTF8.GetString(As.Read(As.ReadUInt32()));
            }
            if ((state & 4) == 4){//t
                C.t = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 8) == 8){//n
                C.n = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 16) == 16){//k
                C.k = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 32) == 32){//l
                C.l = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 192) == 64){//b长度1字节
                C.b = As.Read(As.ReadByte());
            }
            else if ((state & 192) == 128){//b长度2字节
                C.b = As.Read(As.ReadUInt16());
            }
            else if ((state & 192) == 192){//b长度4字节
                C.b = As.Read(As.ReadUInt32());
            }
            // Children follow the parent's fields back to back, so each recursive Read starts
            // where the previous one stopped. Each assignment to C.C is how the node collects
            // them; elsewhere this class reads children back through LstC.
            for (byte i = 0; i < CountChild; i++){
                C.C = Read(As.Position);//读子AST
            }
        }
        else if (mode == 254){//表示254模式，节点描述域支持
            // Layout 254: bit 0 says a child-count byte follows holding count minus one, so 1-256
            // children, and none when the bit is clear. Bits 1-5 flag text, t, n, k and l, all
            // with one-byte lengths. Bits 6-7 size b's length field as in 255.
            byte state = As.ReadByte();
            int CountChild = 0;
            if ((state & 1) == 1){//state 00000001,存储了子数量-1
                // A stored 0 means one child and 255 means 256.
                CountChild = As.ReadByte() + 1;
            }
            if ((state & 2) == 2){//text, state 00000010
                C.text = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 4) == 4){//t, state 00000100
                C.t = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 8) == 8){//n, state 00001000
                C.n = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 16) == 16){//k, state 00010000
                C.k = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 32) == 32){//l, state 00100000
                C.l = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 192) == 64){//state 01000000
                C.b = As.Read(As.ReadByte());
            }
            else if ((state & 192) == 128){//state 10000000
                C.b = As.Read(As.ReadUInt16());
            }
            else if ((state & 192) == 192){//state 11000000
                C.b = As.Read(As.ReadUInt32());
            }
            for (int i = 0; i < CountChild; i++){
                C.C = Read(As.Position);//读子AST
            }
        }
        else if (mode == 253){//数组支持，子数量长度域1-3字节，l为浮点数组
            // Layout 253: bits 0-1 give the width of the child-count field (1, 2 or 3 bytes) and
            // bits 2-4 flag text, t and n. Bits 5-7 give how many 4-byte floats l holds (1-6) or,
            // when all three are set, a vector group. This layout stores no k and no b.
            byte state = As.ReadByte();
            int CountChild = 0;
            if ((state & 3) == 1){//存储子数量的长度域
                CountChild = As.ReadByte();
            }
            else if ((state & 3) == 2){
                CountChild = As.ReadUInt16();
            }
            else if ((state & 3) == 3){
                CountChild = (int)As.ReadUInt24();
            }
            if ((state & 4) == 4){//text
                C.text = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 8) == 8){//t
                C.t = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 16) == 16){//n
                C.n = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            // Example: state 0x61 masked with 224 gives 96, so three floats and 12 bytes are read;
            // its low bits 01 also mean a one-byte child count came first.
            if ((state & 224) == 32){//1个float
                C.l = new List<float>{ As.ReadFloat() };
            }
            else if ((state & 224) == 64){
                C.l = new List<float>{ As.ReadFloat(), As.ReadFloat() };
            }
            else if ((state & 224) == 96){
                C.l = new List<float>{ As.ReadFloat(), As.ReadFloat(), As.ReadFloat() };
            }
            else if ((state & 224) == 128){
                C.l = new List<float>{ As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat() };
            }
            else if ((state & 224) == 160){
                C.l = new List<float>{ As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat() };
            }
            else if ((state & 224) == 192){
                C.l = new List<float>{ As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat() };
            }
            else if ((state & 224) == 224){//向量组
                C.l = As.ReadLstGroupVector();
            }
            for (int i = 0; i < CountChild; i++){
                C.C = Read(As.Position);//读子AST
            }
        }
        else if (mode == 194) {
            // Layout 194: bit 6 flags a child-count byte (count minus one), bit 7 flags an Id
            // stored in l, and bit 5 flags an extra high length byte. Bits 0-4 hold the low five
            // bits of b's length minus one. b is always present and 1-8192 bytes long.
            byte state = As.ReadByte();
            int CountChild = 0;//子数量最多256个, 若没有则为零
            if ((state & 64) == 64) {//子数量存储
                CountChild = As.ReadByte() + 1;
            }
            if ((state & 128) == 128) {//存储l的Id
                C.l = As.ReadId();
            }
            int sizeB = state & 31;
            if ((state & 32) == 32){//说明内容数组长度大于32
                // Example: a 100-byte b stores 99, with low bits 3 in the state and 3 in the extra
                // byte, so 3 | (3 << 5) is 99, and adding one gives 100.
                sizeB |= (As.ReadByte() << 5);
            }
            // Length is stored minus one, so a b can never be empty in this layout.
            sizeB += 1;
            //主要数据[节点ID所在]
            C.b = As.Read(sizeB);
            for (int i = 0; i < CountChild; i++){//子节点
                C.C = Read(As.Position);//读子AST，As.Position已在下一个子节点处
            }
        }
        else if (mode == 10) {
            // Layout 10: bit 6 flags a child-count byte (count minus one) and bit 7 flags a list
            // of Id groups in l. Bits 0-5 hold b's length minus one, so b is always 1-64 bytes
            // with no separate length field. Example: state 0x47 has a count byte and an 8-byte b.
            byte state = As.ReadByte();
            int CountChild = 0;//子数量最多256个, 若没有则为零
            if ((state & 64) == 64){//子数量存储
                CountChild = As.ReadByte();
                CountChild += 1;
            }
            if ((state & 128) == 128) {//存储l的Id组
                C.l = As.ReadLstGroupId();
            }
            int sizeB = state & 63; //移除state的64,128
            sizeB += 1;//变为1-64
            //主要数据[节点ID所在]
            C.b = As.Read(sizeB);
            for (int i = 0; i < CountChild; i++){//子节点
                C.C = Read(As.Position);//读子AST，As.Position已在下一个子节点处
            }
        }
        else{
            throw new Exception("E8");
        }
        return C;
    }
    //读取数组指定位置的一个ACL的属性，不处理子级
    public ACL ReadAttr(long pos){
        // Same field decoding as Read for one node, without recursing into children. Position ends
        // at the node's first child, which is why callers stepping through siblings follow it with
        // Skip.
        As.Position = pos; //移动位置
        ACL C = new ACL();
        C.p = pos;
        if(mode == 255){
            byte  state = As.ReadByte();
            // The count byte is always present in 255, so it is passed over without being decoded.
            As.Skip(1); //略过child数量
            if ((state & 3) == 1){//01
                C.text = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            else if ((state & 3) == 2){//10
                C.text = Encoding.UTF8.GetString(As.Read(As.ReadUInt16()));
            }
            else if ((state & 3) == 3){//11
                C.text = Encoding.UTF8.GetString(As.Read(As.ReadUInt32()));
            }
            if ((state & 4) == 4){//t
                C.t = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 8) == 8){//n
                C.n = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 16) == 16){//k
                C.k = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 32) == 32){//l
                C.l = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 192) == 64){
                C.b = As.Read(As.ReadByte());
            }
            else if ((state & 192) == 128){
                C.b = As.Read(As.ReadUInt16());
            }
            else if ((state & 192) == 192){
                C.b = As.Read(As.ReadUInt32());
            }
        }
        else if (mode == 254){
            byte state = As.ReadByte();
            if ((state & 1) == 1){//state 00000001,存储了子数量
                // Only whether the count byte exists matters here, not its value.
                As.Skip(1);
            }
            if ((state & 2) == 2){//text
                C.text = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 4) == 4){//t
                C.t = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 8) == 8){//n
                C.n = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 16) == 16){//k
                C.k = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 32) == 32){//l
                C.l = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 192) == 64){//state 01000000
                C.b = As.Read(As.ReadByte());
            }
            else if ((state & 192) == 128){//state 10000000
                C.b = As.Read(As.ReadUInt16());
            }
            else if ((state & 192) == 192){//state 11000000
                C.b = As.Read(As.ReadUInt32());
            }
        }
        else if (mode == 253){
            byte  state = As.ReadByte();
            // Only the width of the child-count field (1-3 bytes) matters here, so its value is
            // not decoded.
            if ((state & 3) == 1){//子数量长度域
                As.Skip(1);
            }
            else if ((state & 3) == 2){
                As.Skip(2);
            }
            else if ((state & 3) == 3){
                As.Skip(3);
            }
            if ((state & 4) == 4){//text
                C.text = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 8) == 8){//t
                C.t = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 16) == 16){//n
                C.n = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 224) == 32){
                C.l = new List<float>{ As.ReadFloat() };
            }
            else if ((state & 224) == 64){
                C.l = new List<float>{ As.ReadFloat(), As.ReadFloat() };
            }
            else if ((state & 224) == 96){
                C.l = new List<float>{ As.ReadFloat(), As.ReadFloat(), As.ReadFloat() };
            }
            else if ((state & 224) == 128){
                C.l = new List<float>{ As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat() };
            }
            else if ((state & 224) == 160){
                C.l = new List<float>{ As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat() };
            }
            else if ((state & 224) == 192){
                C.l = new List<float>{ As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat() };
            }
            else if ((state & 224) == 224){
                C.l = As.ReadLstGroupVector();
            }
        }
        else if (mode == 194){
            byte state = As.ReadByte();
            if ((state & 64) == 64){//子数量存储
                As.Skip(1);
            }
            if ((state & 128) == 128){
                C.l = As.ReadId();
            }
            int sizeB = state & 31;
            if ((state & 32) == 32){//说明内容数组长度大于32
                sizeB |= (As.ReadByte() << 5);
            }
            sizeB += 1;
            C.b = As.Read(sizeB);
        }
        else if (mode == 10){
            byte state = As.ReadByte();
            if ((state & 64) == 64){
                As.Skip(1);
            }
            if ((state & 128) == 128) {
                C.l = As.ReadLstGroupId();
            }
            int sizeB = state & 63; //移除state的64,128
            sizeB += 1;
            C.b = As.Read(sizeB);
        }
        else{
            throw new Exception("E9");
        }
        return C;
    }
    //读取数组指定位置的一个ACL的属性，不读b，不处理子级
    public ACL ReadAttrWithout_b(long pos){
        // Decodes one node's small fields but jumps over b by its length field, so large payloads
        // are not copied out. GetLstCwithout_b and GetPosByTextType use it for scanning. Layout
        // 253 has no b and throws.
        As.Position = pos; //移动位置
        ACL C = new ACL();
        C.p = pos;
        if (mode == 255){
            byte state = As.ReadByte();
            As.Skip(1); //略过child数量
            if ((state & 3) == 1){//01
                C.text = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            else if ((state & 3) == 2){//10
                C.text = Encoding.UTF8.GetString(As.Read(As.ReadUInt16()));
            }
            else if ((state & 3) == 3){//11
                C.text = Encoding.UTF8.GetString(As.Read(As.ReadUInt32()));
            }
            if ((state & 4) == 4){//t
                C.t = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 8) == 8){//n
                C.n = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 16) == 16){//k
                C.k = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 32) == 32){//l
                C.l = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 192) == 64){
                // b is passed over using the same 1, 2 or 4-byte length field that Read would
                // decode.
                As.Skip(As.ReadByte());
            }
            else if ((state & 192) == 128){
                As.Skip(As.ReadUInt16());
            }
            else if ((state & 192) == 192){
                As.Skip(As.ReadUInt32());
            }
        }
        else if (mode == 254){
            byte state = As.ReadByte();
            if ((state & 1) == 1){//state 00000001,存储了子数量
                As.Skip(1);
            }
            if ((state & 2) == 2){//text
                C.text = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 4) == 4){//t
                C.t = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 8) == 8){//n
                C.n = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 16) == 16){//k
                C.k = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 32) == 32){//l
                C.l = Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            if ((state & 192) == 64){//state 01000000
                As.Skip(As.ReadByte());
            }
            else if ((state & 192) == 128){//state 10000000
                As.Skip(As.ReadUInt16());
            }
            else if ((state & 192) == 192){//state 11000000
                As.Skip(As.ReadUInt32());
            }
        }
        else if (mode == 253){
            throw new Exception("Ea");
        }
        else if (mode == 194) {
            byte state = As.ReadByte();
            if ((state & 64) == 64){//子数量存储
                As.Skip(1);
            }
            if ((state & 128) == 128) {//l的Id
                C.l = As.ReadId();
            }
            int sizeB = state & 31;
            if ((state & 32) == 32){//说明内容数组长度大于32
                sizeB |= (As.ReadByte() << 5);
            }
            sizeB += 1;
            // In 194, b's length comes from the state's low bits plus the optional high byte, so
            // it is skipped without a length field of its own.
            As.Skip(sizeB);
        }
        else if (mode == 10) {
            byte state = As.ReadByte();
            if ((state & 64) == 64){//子数量存储
                As.Skip(1);
            }
            if ((state & 128) == 128) {//l的Id组
                // In 10 only l is decoded; Position then stays at b's first byte.
                C.l = As.ReadLstGroupId();
            }
        }
        else{
            throw new Exception("Eb");
        }
        return C;
    }
    //快速查找text的值
    public string Read_text(long pos) {
        // Jumps straight to text, skipping only what Write places before it, and returns null when
        // the text flag is clear. Layouts 194 and 10 store no text and throw.
        As.Position = pos; //移动位置
        if (mode == 255) {
            byte state = As.ReadByte();
            // In 255 the count byte always sits between the state byte and text.
            As.Skip(1);
            if ((state & 3) == 1) {//01
                return Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
            else if ((state & 3) == 2) {//10
                return Encoding.UTF8.GetString(As.Read(As.ReadUInt16()));
            }
            else if ((state & 3) == 3) {//11
                return Encoding.UTF8.GetString(As.Read(As.ReadUInt32()));
            }
        }
        else if (mode == 254){
            byte state = As.ReadByte();
            if ((state & 1) == 1) {//state 00000001,存储了子数量
                As.Skip(1);
            }
            if ((state & 2) == 2) {//text
                return Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
        }
        else if (mode == 253) {
            byte state = As.ReadByte();
            if ((state & 3) == 1) {//1
                As.Skip(1);
            }
            else if ((state & 3) == 2) {//2
                As.Skip(2);
            }
            else if ((state & 3) == 3) {//3
                As.Skip(3);
            }
            if ((state & 4) == 4) {//text
                return Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
        }
        else if (mode == 194) {
            throw new Exception("Ee3");
        }
        else if (mode == 10) {
            throw new Exception("Ed");
        }
        else{
            throw new Exception("Ee");
        }
        // Reached only when the text flag was clear in 255, 254 or 253.
        return null;
    }
    //快速查找t的值，主要是增加偏移量
    public string Read_t(long pos) {
        // Same walk as Read_text, but text is passed over by its length field so t can be decoded;
        // returns null when t is absent.
        As.Position = pos; //移动位置
        if (mode == 255) {
            byte state = As.ReadByte();
            As.Skip(1);
            if ((state & 3) == 1) {//01
                As.Skip(As.ReadByte());
            }
            else if ((state & 3) == 2) {//10
                As.Skip(As.ReadUInt16());
            }
            else if ((state & 3) == 3) {//11
                As.Skip(As.ReadUInt32());
            }
            if ((state & 4) == 4) {//t
                return Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
        }
        else if (mode == 254){
            byte state = As.ReadByte();
            if ((state & 1) == 1) {//state 00000001,存储了子数量
                As.Skip(1);
            }
            if ((state & 2) == 2) {//text
                As.Skip(As.ReadByte());
            }
            if ((state & 4) == 4) {//t
                return Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
        }
        else if (mode == 253) {
            byte state = As.ReadByte();
            if ((state & 3) == 1) {//1
                As.Skip(1);
            }
            else if ((state & 3) == 2) {//2
                As.Skip(2);
            }
            else if ((state & 3) == 3) {//3
                As.Skip(3);
            }
            if ((state & 4) == 4){//text
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8) {//t
                // In 253 the t flag is bit 3, one place higher than in 254, because bits 0-1 hold
                // the count width.
                return Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
        }
        else if (mode == 194) {
            throw new Exception("Ee4");
        }
        else if (mode == 10) {
            throw new Exception("E10");
        }
        else {
            throw new Exception("E11");
        }
        return null;
    }
    //快速查找n的值
    public string Read_n(long pos) {
        // Passes over text and t, then decodes n or returns null. Layouts 194 and 10 have no n and
        // throw.
        As.Position = pos; //移动位置
        if (mode == 255) {
            byte state = As.ReadByte();
            As.Skip(1);
            if ((state & 3) == 1) {//01
                As.Skip(As.ReadByte());
            }
            else if ((state & 3) == 2) {//10
                As.Skip(As.ReadUInt16());
            }
            else if ((state & 3) == 3) {//11
                As.Skip(As.ReadUInt32());
            }
            if ((state & 4) == 4) {//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8) {//n
                return Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
        }
        else if (mode == 254){
            byte state = As.ReadByte();
            if ((state & 1) == 1) {//state 00000001,存储了子数量
                As.Skip(1);
            }
            if ((state & 2) == 2) {//text
                As.Skip(As.ReadByte());
            }
            if ((state & 4) == 4) {//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8) {//n
                return Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
        }
        else if (mode == 253) {
            byte state = As.ReadByte();
            if ((state & 3) == 1) {//1
                As.Skip(1);
            }
            else if ((state & 3) == 2) {//2
                As.Skip(2);
            }
            else if ((state & 3) == 3) {//3
                As.Skip(3);
            }
            if ((state & 4) == 4) {//text
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8) {//t
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16) {//n
                return Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
        }
        else if (mode == 194) {
            throw new Exception("Ee5");
        }
        else if (mode == 10) {
            throw new Exception("E27");
        }
        else {
            throw new Exception("E28");
        }
        return null;
    }
    //快速查找k的值
    public object Read_k(long pos) {
        // k exists only in 255 and 254, so the other layouts throw. Although typed object, the
        // result is a string or null.
        As.Position = pos; //移动位置
        if (mode == 255) {
            byte state = As.ReadByte();
            As.Skip(1);
            if ((state & 3) == 1) {//01
                As.Skip(As.ReadByte());
            }
            else if ((state & 3) == 2) {//10
                As.Skip(As.ReadUInt16());
            }
            else if ((state & 3) == 3) {//11
                As.Skip(As.ReadUInt32());
            }
            if ((state & 4) == 4) {//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8) {//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16) {//k
                return Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
        }
        else if (mode == 254){
            byte state = As.ReadByte();
            if ((state & 1) == 1) {//state 00000001,存储了子数量
                As.Skip(1);
            }
            if ((state & 2) == 2) {//text
                As.Skip(As.ReadByte());
            }
            if ((state & 4) == 4) {//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8) {//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16) {//k
                return Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
        }
        else if (mode == 253){
            throw new Exception("E29");
        }
        else if (mode == 194) {
            throw new Exception("Ee6");
        }
        else if (mode == 10) {
            throw new Exception("E2b");
        }
        else {
            throw new Exception("E12");
        }
        return null;
    }
    //快速查找l的值
    public object Read_l(long pos) {
        // The returned type depends on the layout: a string in 255 and 254, a List<float> or
        // vector group in 253, an Id in 194 and a list of Id groups in 10. Null when the l flag is
        // clear.
        As.Position = pos; //移动位置
        if (mode == 255) {
            byte state = As.ReadByte();
            As.Skip(1);
            if ((state & 3) == 1) {//01
                As.Skip(As.ReadByte());
            }
            else if ((state & 3) == 2) {//10
                As.Skip(As.ReadUInt16());
            }
            else if ((state & 3) == 3) {//11
                As.Skip(As.ReadUInt32());
            }
            if ((state & 4) == 4) {//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8) {//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16) {//k
                As.Skip(As.ReadByte());
            }
            if ((state & 32) == 32) {//l
                return Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
        }
        else if (mode == 254){
            byte state = As.ReadByte();
            if ((state & 1) == 1) {//state 00000001,存储了子数量
                As.Skip(1);
            }
            if ((state & 2) == 2) {//text
                As.Skip(As.ReadByte());
            }
            if ((state & 4) == 4) {//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8) {//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16) {//k
                As.Skip(As.ReadByte());
            }
            if ((state & 32) == 32) {//l
                return Encoding.UTF8.GetString(As.Read(As.ReadByte()));
            }
        }
        else if (mode == 253) {
            byte state = As.ReadByte();
            if ((state & 3) == 1) {//1
                As.Skip(1);
            }
            else if ((state & 3) == 2) {//2
                As.Skip(2);
            }
            else if ((state & 3) == 3) {//3
                As.Skip(3);
            }
            if ((state & 4) == 4) {//text
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8) {//t
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16) {//n
                As.Skip(As.ReadByte());
            }
            // The float count comes from state bits 5-7 exactly as in Read.
            if ((state & 224) == 32) {
                return new List<float> { As.ReadFloat() };
            }
            else if ((state & 224) == 64) {
                return new List<float> { As.ReadFloat(), As.ReadFloat() };
            }
            else if ((state & 224) == 96) {
                return new List<float> { As.ReadFloat(), As.ReadFloat(), As.ReadFloat() };
            }
            else if ((state & 224) == 128) {
                return new List<float> { As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat() };
            }
            else if ((state & 224) == 160) {
                return new List<float> { As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat() };
            }
            else if ((state & 224) == 192) {
                return new List<float> { As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat(), As.ReadFloat() };
            }
            else if ((state & 224) == 224) {//向量组
                return As.ReadLstGroupVector();
            }
        }
        else if (mode == 194) {
            byte state = As.ReadByte();
            if ((state & 64) == 64) {//子数量存储
                As.Skip(1);
            }
            if ((state & 128) == 128) {//l的Id
                // In 194 the Id sits right after the optional count byte.
                return As.ReadId();
            }
        }
        else if (mode == 10) {
            byte state = As.ReadByte();
            if ((state & 64) == 64) {//子数量存储
                As.Skip(1);
            }
            if ((state & 128) == 128) {//l的Id组
                return As.ReadLstGroupId();
            }
        }
        else {
            throw new Exception("E13");
        }
        return null;
    }
    //快速查找b，当没有找到时，返回null
    public byte[] Read_b(long pos){
        // Skips every field Write places before b and copies b out. In 255 and 254 it returns null
        // when bits 6-7 are clear, while 194 and 10 always hold b. Layout 253 has no b and throws.
        As.Position = pos; //移动位置
        if (mode == 255){
            byte state = As.ReadByte();
            As.Skip(1);
            if ((state & 3) == 1){//01
                As.Skip(As.ReadByte());
            }
            else if ((state & 3) == 2){//10
                As.Skip(As.ReadUInt16());
            }
            else if ((state & 3) == 3){//11
                As.Skip(As.ReadUInt32());
            }
            if ((state & 4) == 4){//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8){//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16){//k
                As.Skip(As.ReadByte());
            }
            if ((state & 32) == 32){//l
                As.Skip(As.ReadByte());
            }
            if ((state & 192) == 64){
                return As.Read(As.ReadByte());
            }
            else if ((state & 192) == 128){
                return As.Read(As.ReadUInt16());
            }
            else if ((state & 192) == 192){
                return As.Read(As.ReadUInt32());
            }
        }
        else if (mode == 254){
            byte state = As.ReadByte();
            if ((state & 1) == 1){//state 00000001,存储了子数量
                As.Skip(1);
            }
            if ((state & 2) == 2){//text
                As.Skip(As.ReadByte());
            }
            if ((state & 4) == 4){//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8){//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16){//k
                As.Skip(As.ReadByte());
            }
            if ((state & 32) == 32){//l
                As.Skip(As.ReadByte());
            }
            if ((state & 192) == 64){//state 01000000
                return As.Read(As.ReadByte());
            }
            else if ((state & 192) == 128){//state 10000000
                return As.Read(As.ReadUInt16());
            }
            else if ((state & 192) == 192){//state 11000000
                return As.Read(As.ReadUInt32());
            }
        }
        else if (mode == 253){
            throw new Exception("E14");
        }
        else if (mode == 194) {
            byte state = As.ReadByte();
            if ((state & 64) == 64) {//子数量存储
                As.Skip(1);
            }
            if ((state & 128) == 128) {//l的Id
                // SkipId moves past the Id without building it, since only b is wanted.
                As.SkipId();
            }
            int sizeB = state & 31;
            if ((state & 32) == 32) {//说明内容数组长度大于32
                sizeB |= (As.ReadByte() << 5);
            }
            // Example: state low bits 31 with high byte 255 give 8191, plus one is 8192, the
            // largest b this layout holds.
            sizeB += 1;//变为1-8192
            //主要数据[节点ID所在]
            return As.Read(sizeB);
        }
        else if (mode == 10) {
            byte state = As.ReadByte();
            if ((state & 64) == 64) {//子数量存储
                As.Skip(1);
            }
            // The Id groups are skipped without decoding, so Position lands on b's first byte.
            if ((state & 128) == 128) {//l的Id组
                As.SkipLstGroupId();
            }
            int sizeB = state & 63; //移除state的64,128
            sizeB += 1;//变为1-64
            //主要数据[节点ID所在]
            return As.Read(sizeB);
        }
        else {
            throw new Exception("E15");
        }
        return null;
    }
    //快速查找b，但只查第一个字节
    public byte[] Read_shortb(long pos) {
        // Returns only b's first byte as a one-element array, so callers can tag children without
        // copying whole payloads. Returns an empty array when the stored length is zero and null
        // when b is absent. GetLstCbshort calls it for every child.
        As.Position = pos; //移动位置
        if (mode == 255){
            byte state = As.ReadByte();
            As.Skip(1);
            if ((state & 3) == 1){//01
                As.Skip(As.ReadByte());
            }
            else if ((state & 3) == 2){//10
                As.Skip(As.ReadUInt16());
            }
            else if ((state & 3) == 3){//11
                As.Skip(As.ReadUInt32());
            }
            if ((state & 4) == 4){//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8){//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16){//k
                As.Skip(As.ReadByte());
            }
            if ((state & 32) == 32){//l
                As.Skip(As.ReadByte());
            }
            // -1 marks "no b", since any real length, including zero, is non-negative.
            long l = -1;
            if ((state & 192) == 64){
                l = As.ReadByte();
            }
            else if ((state & 192) == 128){
                l = As.ReadUInt16();
            }
            else if ((state & 192) == 192){
                l = As.ReadUInt32();
            }
            if (l != -1){
                if (l == 0){
                    return new byte[0];
                }
                return As.Read(1);
            }
        }
        else if (mode == 254){
            byte state = As.ReadByte();
            if ((state & 1) == 1){//state 00000001,存储了子数量
                As.Skip(1);
            }
            if ((state & 2) == 2){//text
                As.Skip(As.ReadByte());
            }
            if ((state & 4) == 4){//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8){//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16){//k
                As.Skip(As.ReadByte());
            }
            if ((state & 32) == 32){//l
                As.Skip(As.ReadByte());
            }
            long l = -1;
            if ((state & 192) == 64){//state 01000000
                l = As.ReadByte();
            }
            else if ((state & 192) == 128){//state 10000000
                l = As.ReadUInt16();
            }
            else if ((state & 192) == 192){//state 11000000
                l = As.ReadUInt32();
            }

            if (l != -1){
                if (l == 0){
                    return new byte[0];
                }
                return As.Read(1);
            }
        }
        else if (mode == 253){
            throw new Exception("E16");
        }
        else if (mode == 194) {
            byte state = As.ReadByte();
            if ((state & 64) == 64) {//子数量存储
                As.Skip(1);
            }
            if ((state & 128) == 128) {//l的Id
                As.SkipId();
            }
            // Only the high length byte needs passing over: the low bits live in the state, and
            // because b is never empty the next byte is b's first.
            if ((state & 32) == 32) {//内容长度的高位字节
                As.Skip(1);
            }
            return As.Read(1);
        }
        else if (mode == 10) {
            byte state = As.ReadByte();
            if ((state & 64) == 64) {//子数量存储
                As.Skip(1);
            }
            if ((state & 128) == 128) {//l的Id组
                As.SkipLstGroupId();
            }
            // Layout 10 has no length field and b holds at least one byte, so the first data byte
            // follows l directly.
            return As.Read(1);
        }
        else {
            throw new Exception("E17");
        }
        return null;
    }
    //快速查找b并作为CKBL返回，当没有找到时，返回null
    public CKBL Read_b_asCKBL(long pos) {
        // Treats b as a nested CKB buffer whose last byte is its own mode, and wraps it in a new
        // CKBL. Returns null when b is absent in 255 and 254. An empty b makes the new CKBL throw
        // in GetMode.
        As.Position = pos; //移动位置
        if (mode == 255) {
            byte state = As.ReadByte();
            As.Skip(1);
            if ((state & 3) == 1) {//01
                As.Skip(As.ReadByte());
            }
            else if ((state & 3) == 2) {//10
                As.Skip(As.ReadUInt16());
            }
            else if ((state & 3) == 3) {//11
                As.Skip(As.ReadUInt32());
            }
            if ((state & 4) == 4) {//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8) {//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16) {//k
                As.Skip(As.ReadByte());
            }
            if ((state & 32) == 32) {//l
                As.Skip(As.ReadByte());
            }
            if ((state & 192) == 64) {
                return new CKBL(As.Read(As.ReadByte()));
            }
            else if ((state & 192) == 128) {
                return new CKBL(As.Read(As.ReadUInt16()));
            }
            else if ((state & 192) == 192) {
                return new CKBL(As.Read(As.ReadUInt32()));
            }
        }
        else if (mode == 254){
            byte state = As.ReadByte();
            if ((state & 1) == 1){//state 00000001,存储了子数量
                As.Skip(1);
            }
            if ((state & 2) == 2){//text
                As.Skip(As.ReadByte());
            }
            if ((state & 4) == 4){//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8){//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16){//k
                As.Skip(As.ReadByte());
            }
            if ((state & 32) == 32){//l
                As.Skip(As.ReadByte());
            }
            if ((state & 192) == 64){//state 01000000
                return new CKBL(As.Read(As.ReadByte()));
            }
            else if ((state & 192) == 128){//state 10000000
                return new CKBL(As.Read(As.ReadUInt16()));
            }
            else if ((state & 192) == 192){//state 11000000
                return new CKBL(As.Read(As.ReadUInt32()));
            }
        }
        else if (mode == 253){
            throw new Exception("E18");
        }
        else if (mode == 194) {
            byte state = As.ReadByte();
            if ((state & 64) == 64) {//子数量存储
                As.Skip(1);
            }
            if ((state & 128) == 128) {//l的Id
                As.SkipId();
            }
            int sizeB = state & 31;
            if ((state & 32) == 32) {//说明内容数组长度大于32
                sizeB |= (As.ReadByte() << 5);
            }
            sizeB += 1;//变为1-8192
            //主要数据[节点ID所在]
            return new CKBL(As.Read(sizeB));
        }
        else if (mode == 10) {
            byte state = As.ReadByte();
            if ((state & 64) == 64) {//子数量存储
                As.Skip(1);
            }
            if ((state & 128) == 128) {//l的Id组
                As.SkipLstGroupId();
            }
            int sizeB = state & 63; //移除state的64,128
            sizeB += 1;//变为1-64
            //主要数据[节点ID所在]
            return new CKBL(As.Read(sizeB));
        }
        else {
            throw new Exception("E19");
        }
        return null;
    }
    //略过ACL里的属性部分，返回子数量
    int SkipAttr(){
        // Moves Position past one node's own fields without building anything and returns its
        // child count, leaving Position at the first child. Skip, the list methods and the editing
        // methods rely on this, so it must pass exactly the bytes Write emits for each layout.
        int CountChild = 0;
        if (mode == 255){
            byte state = As.ReadByte();
            // In 255 the count byte is the count itself; in 254, 194 and 10 it is count minus one.
            CountChild = As.ReadByte(); //子数量
            if ((state & 3) == 1){//01
                As.Skip(As.ReadByte());
            }
            else if ((state & 3) == 2){//10
                As.Skip(As.ReadUInt16());
            }
            else if ((state & 3) == 3){//11
                As.Skip(As.ReadUInt32());
            }
            if ((state & 4) == 4){//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8){//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16){//k
                As.Skip(As.ReadByte());
            }
            if ((state & 32) == 32){//l
                As.Skip(As.ReadByte());
            }
            if ((state & 192) == 64){
                As.Skip(As.ReadByte());
            }
            else if ((state & 192) == 128){
                As.Skip(As.ReadUInt16());
            }
            else if ((state & 192) == 192){
                As.Skip(As.ReadUInt32());
            }
        }
        else if (mode == 254){
            byte state = As.ReadByte();
            if ((state & 1) == 1){//子数量存储
                // 254 stores count minus one, so one is added back; a clear bit means zero
                // children.
                CountChild = As.ReadByte() + 1;
            }
            if ((state & 2) == 2){//text
                As.Skip(As.ReadByte());
            }
            if ((state & 4) == 4){//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8){//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16){//k
                As.Skip(As.ReadByte());
            }
            if ((state & 32) == 32){//l
                As.Skip(As.ReadByte());
            }
            if ((state & 192) == 64){//state 01000000
                As.Skip(As.ReadByte());
            }
            else if ((state & 192) == 128){//state 10000000
                As.Skip(As.ReadUInt16());
            }
            else if ((state & 192) == 192){//state 11000000
                As.Skip(As.ReadUInt32());
            }
        }
        else if (mode == 253){
            //state的二进制，低2位是子数量长度域，随后3位是text、t、n，高3位是float数量(1-6)或向量组(7)
            byte state = As.ReadByte();
            // The count field is 1, 2 or 3 bytes wide as bits 0-1 say; the 3-byte form is read by
            // ReadUInt24.
            if ((state & 3) == 1){//存储子数量的长度域
                CountChild = As.ReadByte();
            }
            else if ((state & 3) == 2){
                CountChild = As.ReadUInt16();
            }
            else if ((state & 3) == 3){
                CountChild = (int)As.ReadUInt24();
            }
            if ((state & 4) == 4){//text，跳过
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8){//t，跳过
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16){//n，跳过
                As.Skip(As.ReadByte());
            }
            // Each float is 4 bytes, so the bits 5-7 value selects 4 times the float count: 32
            // skips 4 bytes and 192 skips 24.
            if ((state & 224) == 32){//state == 00100000
                As.Skip(4);
            }
            else if ((state & 224) == 64){//state == 01000000
                As.Skip(8);
            }
            else if ((state & 224) == 96){//state == 01100000
                As.Skip(12);
            }
            else if ((state & 224) == 128){//state == 10000000
                As.Skip(16);
            }
            else if ((state & 224) == 160){//state == 10100000
                As.Skip(20);
            }
            else if ((state & 224) == 192){//state == 11000000
                As.Skip(24);
            }
            else if ((state & 224) == 224){//state == 11100000
                // A vector group carries its own size, so SkipLstGroupVector measures it.
                As.SkipLstGroupVector();
            }
        }
        else if (mode == 194) {
            byte state = As.ReadByte();
            if ((state & 64) == 64) {//子数量存储
                CountChild = As.ReadByte() + 1;
            }
            if ((state & 128) == 128) {//l的Id
                As.SkipId();
            }
            int sizeB = state & 31;
            if ((state & 32) == 32) {//说明内容数组长度大于32
                sizeB |= (As.ReadByte() << 5);
            }
            sizeB += 1;//变为1-8192
            // b's length is rebuilt from the state's low bits and the optional high byte before
            // skipping, as in Read.
            As.Skip(sizeB);
        }
        else if (mode == 10) {
            byte state = As.ReadByte();
            if ((state & 64) == 64) {//子数量存储
                CountChild = As.ReadByte() + 1;
            }
            if ((state & 128) == 128) {//l的Id组
                As.SkipLstGroupId();
            }
            // Length minus one is in bits 0-5, so one is added back: state 0x47 skips 8 bytes.
            As.Skip((state & 63) + 1);
        }
        else {
            throw new Exception("E1a");
        }
        return CountChild;
    }
    //移动到指定位置后，略过整个节点及其子级
    void Skip(long pos){
        // Leaves Position just past the whole subtree at pos by recursing once per child, because
        // children sit back to back after their parent. ToCKB, Add and Delete measure a subtree as
        // Position after Skip minus its start. Recursion depth equals tree depth.
        As.Position = pos; //移动位置
        int CountChild = SkipAttr(); //本节点孩子数量
        //然后开始读子级
        for (int i = 0; i < CountChild; i++){
            Skip(As.Position);
        }
    }
    //读取指定节点的所有子节点属性，用的新建对象
    public ACL GetLst(long pos){
        // Builds a detached parent whose children are attribute-only copies, with p set, of each
        // direct child of the node at pos; grandchildren are not read. The returned parent carries
        // only p.
        ACL C = new ACL();
        C.p = pos;
        As.Position = pos; //移动位置
        int CountChild = SkipAttr(); //本节点孩子数量
        //然后开始读子级
        for (int i = 0; i < CountChild; i++){
            pos = As.Position;
            C.C = ReadAttr(pos);
            // ReadAttr stops at the child's own first child, so Skip from the child's start is
            // needed to land on the next sibling.
            Skip(pos);
        }
        return C;
    }
    //读取指定节点的所有子节点b的第一个字节，用的新建对象
    public ACL GetLstCbshort(long pos){
        // Lists each direct child's offset together with just the first byte of its b, from
        // Read_shortb; every other field stays unset.
        ACL C = new ACL();
        C.p = pos;
        As.Position = pos; //移动位置
        int CountChild = SkipAttr(); //本节点孩子数量
        //然后开始读子级
        for (int i = 0; i < CountChild; i++){
            pos = As.Position;
            // Read_shortb moves Position, so Skip from the saved pos restores the walk to the next
            // sibling.
            C.C = new ACL() { b = Read_shortb(pos), p = pos };
            Skip(pos);
        }
        return C;
    }
    //返回指定节点的所有子节点的位置
    public List<long> GetLstPos(long pos){
        // Offsets of the direct children in stream order; ClearLst reverses them before deleting.
        List<long> all = new List<long>();
        As.Position = pos; //移动位置
        int CountChild = SkipAttr(); //本节点孩子数量
        //然后开始读子级
        for (int i = 0; i < CountChild; i++){
            all.Add(As.Position);
            Skip(As.Position);
        }
        return all;
    }
    //读取指定节点的所有子节点属性，不读b
    public ACL GetLstCwithout_b(long pos){
        // ReadAttrWithout_b throws in 253, so this layout is refused up front. Unlike GetLst, the
        // returned parent's p is not set.
        if (mode == 253){
            throw new Exception("E1b");
        }
        ACL C = new ACL();
        As.Position = pos; //移动位置
        int CountChild = SkipAttr(); //本节点孩子数量
        //然后开始读子级
        for (int i = 0; i < CountChild; i++){
            pos = As.Position;
            C.C = ReadAttrWithout_b(pos);
            Skip(pos);
        }
        return C;
    }
    //按文本查找子节点，用的新建
    public ACL GetByText(long pos, string text) {
        // Returns the first direct child whose text equals the argument. When nothing matches it
        // returns a new empty ACL, not null as GetByTextType does.
        As.Position = pos; //移动位置
        int CountChild = SkipAttr(); //本节点孩子数量
        //然后开始读子级
        for (int i = 0; i < CountChild; i++) {
            pos = As.Position;
            ACL C = ReadAttr(pos);
            // String == compares by value, so a null argument matches the first child that has no
            // text.
            if (C.text == text) {
                return C;
            }
            Skip(pos);
        }
        return new ACL();
    }
    //按类型查找子节点，用的新建
    public List<ACL> GetByType(long pos, string type){
        // Collects every direct child whose t equals type, in stream order, with b included; an
        // empty list when none match.
        List<ACL> Ret = new List<ACL>();
        As.Position = pos; //移动位置
        int CountChild = SkipAttr(); //本节点孩子数量
        //然后开始读子级
        for (int i = 0; i < CountChild; i++){
            pos = As.Position;
            ACL C = ReadAttr(pos);
            if (C.t == type){
                Ret.Add(C);
            }
            Skip(pos);
        }
        return Ret;
    }
    //按文本和类型查找子节点,用的新建
    public ACL GetByTextType(long pos, string text, string type){
        // First direct child matching both text and t, decoded with b; null when none match.
        As.Position = pos; //移动位置
        int CountChild = SkipAttr(); //本节点孩子数量
        //然后开始读子级
        for (int i = 0; i < CountChild; i++){
            pos = As.Position;
            ACL C = ReadAttr(pos);
            if (C.text == text && C.t == type){
                return C;
            }
            Skip(pos);
        }
        return null;
    }
    //按文本和类型查找子节点的位置，没有找到返回-1
    public long GetPosByTextType(long pos, string text, string type){
        // Same match as GetByTextType, but decodes without b and returns only the child's offset,
        // or -1. Delete treats -1 as "nothing to delete".
        As.Position = pos; //移动位置
        int CountChild = SkipAttr(); //本节点孩子数量
        //然后开始读子级
        for (int i = 0; i < CountChild; i++){
            pos = As.Position;
            ACL C = ReadAttrWithout_b(pos);
            if (C.text == text && C.t == type){
                return C.p;
            }
            Skip(pos);
        }
        return -1;
    }

    //递归查找全部带l的节点，连同路径上累积的b加入CLstRet
    public void GetAllLst_l(long pos, ACL CLstRet, List<byte> LstByte){
        // Walks the whole subtree below pos depth-first. For each node with an l, it adds a new
        // child to CLstRet holding that l and the concatenation of the b values from the first
        // level below pos down to that node. Example: a child with b {1} whose own child has b {2}
        // and an l produces an entry with b {1, 2}.
        foreach (ACL lD in GetLst(pos).LstC){
            // Each child gets its own copy of the prefix so siblings do not extend each other's
            // path. Every node on the way needs a non-null b, since List.AddRange rejects null.
            List<byte> LstByte2 = new List<byte>(LstByte);
            LstByte2.AddRange(lD.b); //加入当前节点b
            if (lD.l != null){ //加入当前节点l
                // Entries are new nodes holding only l and the path bytes; no offset is recorded.
                CLstRet.C = new ACL() { l = lD.l, b = LstByte2.ToArray() };
            }
            // Recurses from the child's offset with the extended prefix, so every level below pos
            // is covered.
            GetAllLst_l(lD.p, CLstRet, LstByte2); //递归
        }
    }
    #endregion
    #region 私有方法
    //写入数组，把属性和所有子级均转为字节
    void Write(ACL C){
        // Appends the node and its subtree at the current Position in pre-order and records the
        // node's start in C.p. A placeholder state byte goes first because the flags are only
        // known once each field is sized. SetByte then patches it at pos before the children are
        // written.
        if (C == null){
            throw new Exception("E1c");
        }
        long pos = As.Position; //节点开头，先空出一个byte的状态
        if (mode == 255){
            // 255 keeps the count in one byte, so at most 255 children.
            if (C.LstC.Count > 255){
                throw new Exception("E1d");
            }
            byte[] ba = null;
            byte state = 0;
            As.WriteByte(state); //插入一个字节的状态，后面补全
            As.WriteByte((byte)C.LstC.Count); //子数量
            if (C.text != null){
                ba = System.Text.Encoding.UTF8.GetBytes(C.text);
                // Text's length field grows with its UTF-8 size: under 256 bytes uses one byte,
                // under 65536 two, else four. Sizes count bytes, not characters: 100 CJK
                // characters encode to 300 bytes and take the two-byte form.
                if (ba.Length < 256){
                    state |= 1;
                    As.WriteByte((byte)ba.Length);
                    As.Write(ba);
                }
                else if (ba.Length < 65536){
                    state |= 2;
                    As.WriteUInt16((ushort)ba.Length);
                    As.Write(ba);
                }
                else if (ba.LongLength < 4294967296){
                    state |= 3;
                    As.WriteUInt32((uint)ba.Length);
                    As.Write(ba);
                }
                else{
                    throw new Exception("E1e");
                }
            }
            // t, n, k and l have one-byte lengths in this layout, so more than 255 UTF-8 bytes
            // throws. An empty string is still written, as length 0, and sets its flag.
            if (C.t != null){
                ba = System.Text.Encoding.UTF8.GetBytes(C.t);
                if (ba.Length < 256){
                    state |= 4; //00000100 t
                    As.WriteByte((byte)ba.Length);
                    As.Write(ba);
                }
                else{
                    throw new Exception("E1f");
                }
            }
            if (C.n != null) {
                // n, k and l go through as string, so a non-string value turns into null and
                // Encoding.GetBytes rejects it.
                ba = System.Text.Encoding.UTF8.GetBytes(C.n as string);
                if (ba.Length < 256){
                    state |= 8; //00001000 n
                    As.WriteByte((byte)ba.Length);
                    As.Write(ba);
                }
                else{
                    throw new Exception("E20");
                }
            }
            if (C.k != null) {
                ba = System.Text.Encoding.UTF8.GetBytes(C.k as string);
                if (ba.Length < 256){
                    state |= 16; //00010000 k
                    As.WriteByte((byte)ba.Length);
                    As.Write(ba);
                }
                else{
                    throw new Exception("E21");
                }
            }
            if (C.l != null) {
                ba = System.Text.Encoding.UTF8.GetBytes(C.l as string);
                if (ba.Length < 256) {
                    state |= 32; //00100000 l
                    As.WriteByte((byte)ba.Length);
                    As.Write(ba);
                }
                else {
                    throw new Exception("E22");
                }
            }
            // b uses the same three length-field sizes as text, but in bits 6-7: 64, 128 and 192.
            if (C.b != null){
                ba = C.b;
                if (ba.Length < 256){
                    state |= 64;
                    As.WriteByte((byte)ba.Length);
                    As.Write(ba);
                }
                else if (ba.Length < 65536){
                    state |= 128;
                    As.WriteUInt16((ushort)ba.Length);
                    As.Write(ba);
                }
                else if (ba.LongLength < 4294967296){
                    state |= 192; //11000000
                    As.WriteUInt32((uint)ba.Length);
                    As.Write(ba);
                }
                else{
                    throw new Exception("E23");
                }
            }
            // Patched only after all the node's fields are written and before its children, so
            // each node's header is final before recursion moves on.
            As.SetByte(state, pos); //补全状态字节
            foreach (ACL cD in C.LstC){
                Write(cD);
            }
        }
        else if (mode == 254){
            //状态字节: 1子数量 2text 4t 8n 16k 32l 64/128/192 b长度域
            if (C.LstC.Count > 256){
                throw new Exception("E24");
            }
            byte[] ba = null;
            byte state = 0;
            As.WriteByte(state); //插入一个字节的状态，后面补全
            if (C.LstC.Count > 0){//存子数量-1
                // Count is stored minus one, which is why up to 256 children fit. Example: 3
                // children store 2; no children write no byte and leave bit 0 clear.
                As.WriteByte((byte)(C.LstC.Count - 1));
                state |= 1;//当前节点有子节点
            }
            // Unlike 255, text here has a one-byte length only, so it is limited to 255 UTF-8
            // bytes.
            if (C.text != null){
                ba = System.Text.Encoding.UTF8.GetBytes(C.text);
                if (ba.Length < 256){
                    state |= 2;
                    As.WriteByte((byte)ba.Length);
                    As.Write(ba);
                }
                else{
                    throw new Exception("E25");
                }
            }
            if (C.t != null){
                ba = System.Text.Encoding.UTF8.GetBytes(C.t);
                if (ba.Length < 256){
                    state |= 4; //00000100 t
                    As.WriteByte((byte)ba.Length);
                    As.Write(ba);
                }
                else{
                    throw new Exception("E2c");
                }
            }
            if (C.n != null) {
                ba = System.Text.Encoding.UTF8.GetBytes(C.n as string);
                if (ba.Length < 256){
                    state |= 8; //00001000 n
                    As.WriteByte((byte)ba.Length);
                    As.Write(ba);
                }
                else{
                    throw new Exception("E2d");
                }
            }
            if (C.k != null) {
                ba = System.Text.Encoding.UTF8.GetBytes(C.k as string);
                if (ba.Length < 256){
                    state |= 16; //00010000 k
                    As.WriteByte((byte)ba.Length);
                    As.Write(ba);
                }
                else{
                    throw new Exception("E2e");
                }
            }
            if (C.l != null) {
                ba = System.Text.Encoding.UTF8.GetBytes(C.l as string);
                if (ba.Length < 256) {
                    state |= 32; //00100000 l
                    As.WriteByte((byte)ba.Length);
                    As.Write(ba);
                }
                else {
                    throw new Exception("E2f");
                }
            }
            if (C.b != null){//节点b数据
                ba = C.b;
                if (ba.Length < 256){
                    state |= 64;
                    As.WriteByte((byte)ba.Length);
                    As.Write(ba);
                }
                else if (ba.Length < 65536){
                    state |= 128;
                    As.WriteUInt16((ushort)ba.Length);
                    As.Write(ba);
                }
                else if (ba.LongLength < 4294967296){
                    state |= 192; //11000000
                    As.WriteUInt32((uint)ba.Length);
                    As.Write(ba);
                }
                else{
                    throw new Exception("E30");
                }
            }
            As.SetByte(state, pos); //补全状态字节
            foreach (ACL cD in C.LstC){
                Write(cD); //递归写入子节点
            }
        }
        else if (mode == 253){
            // 16777215 is the largest value a 3-byte count field holds.
            if (C.LstC.Count > 16777215){
                throw new Exception("E3b");
            }
            byte[] ba = null;
            byte state = 0;
            As.WriteByte(state); //插入一个字节的状态，后面补全
            // The count field is written even for zero children, as one byte, so bits 0-1 are
            // never 00 in output from Write.
            if (C.LstC.Count < 256){
                As.WriteByte((byte)C.LstC.Count); //子数量
                state |= 1; //00000001
            }
            else if (C.LstC.Count < 65536){
                As.WriteUInt16((ushort)C.LstC.Count);
                state |= 2; //00000010
            }
            else{
                As.WriteUInt24((uint)C.LstC.Count);
                state |= 3; //00000011
            }
            if (C.text != null) {
                ba = System.Text.Encoding.UTF8.GetBytes(C.text);
                if (ba.Length < 256) {
                    state |= 4;
                    As.WriteByte((byte)ba.Length);
                    As.Write(ba);
                }
                else {
                    throw new Exception("E31");
                }
            }
            if (C.t != null) {
                ba = System.Text.Encoding.UTF8.GetBytes(C.t);
                if (ba.Length < 256) {
                    state |= 8; //00001000 t
                    As.WriteByte((byte)ba.Length);
                    As.Write(ba);
                }
                else {
                    throw new Exception("E32");
                }
            }

            if (C.n != null) {
                ba = System.Text.Encoding.UTF8.GetBytes(C.n as string);
                if (ba.Length < 256) {
                    state |= 16; //00010000 n
                    As.WriteByte((byte)ba.Length);
                    As.Write(ba);
                }
                else {
                    throw new Exception("E32");
                }
            }
            if (C.l != null){
                // A List<float> of 1 to 6 values is written as raw 4-byte floats, with 32 times
                // the count in bits 5-7; other counts throw. A List<List<float>> uses the group
                // encoding with value 224. k and b are never written in this layout.
                if (C.l is List<float>){ //高3位存float数量1-6
                    List<float> l1 = (C.l as List<float>);
                    if (l1.Count == 1){
                        As.WriteFloat(l1[0]);
                        state |= 32;
                    }
                    else if (l1.Count == 2){
                        As.WriteFloat(l1[0]);
                        As.WriteFloat(l1[1]);
                        state |= 64;
                    }
                    else if (l1.Count == 3){
                        As.WriteFloat(l1[0]);
                        As.WriteFloat(l1[1]);
                        As.WriteFloat(l1[2]);
                        state |= 96;
                    }
                    else if (l1.Count == 4){
                        As.WriteFloat(l1[0]);
                        As.WriteFloat(l1[1]);
                        As.WriteFloat(l1[2]);
                        As.WriteFloat(l1[3]);
                        state |= 128;
                    }
                    else if (l1.Count == 5){
                        As.WriteFloat(l1[0]);
                        As.WriteFloat(l1[1]);
                        As.WriteFloat(l1[2]);
                        As.WriteFloat(l1[3]);
                        As.WriteFloat(l1[4]);
                        state |= 160;
                    }
                    else if (l1.Count == 6){
                        As.WriteFloat(l1[0]);
                        As.WriteFloat(l1[1]);
                        As.WriteFloat(l1[2]);
                        As.WriteFloat(l1[3]);
                        As.WriteFloat(l1[4]);
                        As.WriteFloat(l1[5]);
                        state |= 192;
                    }
                    else{
                        throw new Exception("E33");
                    }
                }
                else if (C.l is List<List<float>>){
                    // WriteLstGroupVector writes the group in whatever form ReadLstGroupVector and
                    // SkipLstGroupVector decode.
                    As.WriteLstGroupVector(C.l as List<List<float>>);
                    state |= 224; //11100000 向量组
                }
                else{
                    throw new Exception("E34");
                }
            }
            As.SetByte(state, pos); //补全状态字节
            foreach (ACL cD in C.LstC){
                Write(cD);
            }
        }
        else if (mode == 194) {
            // The count is stored minus one in one byte, so up to 256 children.
            if (C.LstC.Count > 256){
                throw new Exception("Ee7");
            }
            // b is mandatory here because its length is encoded as length minus one, so 0 bytes
            // and over 8192 bytes are rejected.
            if (C.b == null){
                throw new Exception("Ee8");
            }
            if (C.b.Length > 8192 || C.b.Length == 0){
                throw new Exception("Ee9");
            }
            byte state = 0;
            As.WriteByte(state); //插入一个字节的状态，后面补全
            if (C.LstC.Count > 0){ //存子数量-1
                state |= 64;
                // Example: 3 children store 2 and set bit 6; a leaf writes no count byte.
                As.WriteByte((byte)(C.LstC.Count - 1));
            }
            if (C.l != null){ //l的Id
                state |= 128;
                // The cast unboxes, so l must hold a uint.
                As.WriteId((uint)C.l);
            }
            // Up to 32 bytes, length minus one fits the state's five low bits. Longer b stores
            // bits 5 and up in an extra byte written before the data. Example: 33 bytes store 32,
            // giving low bits 0, bit 5 set and extra byte 1.
            if (C.b.Length > 32){//长度大于32时多用1字节存储长度高位
                state |= 32;
                state |= (byte)((C.b.Length - 1) & 31);
                As.WriteByte((byte)((C.b.Length - 1) >> 5));
                As.Write(C.b);
            }
            else{
                state |= (byte)((C.b.Length - 1) & 31);
                As.Write(C.b);
            }
            As.SetByte(state, pos); //补全状态字节
            foreach (ACL cD in C.LstC){
                Write(cD);
            }
        }
        else if(mode == 10) {
            if (C.LstC.Count > 256) {
                throw new Exception("E39");
            }
            if (C.b == null) {
                throw new Exception("E3a");
            }
            // Six bits hold length minus one, so b must be 1-64 bytes.
            if (C.b.Length > 64 || C.b.Length == 0){
                throw new Exception("E3c");
            }
            byte state = 0;
            As.WriteByte(state); //插入一个字节的状态，后面补全
            if (C.LstC.Count > 0) {//存子数量-1
                As.WriteByte((byte)(C.LstC.Count - 1));
                state |= 64;
            }
            // Only a List<List<uint>> is stored; an l of any other type is left out and bit 7
            // stays clear.
            if (C.l != null && C.l is List<List<uint>>){
                As.WriteLstGroupId(C.l as List<List<uint>>);
                state |= 128;
            }
            // Example: an 8-byte b puts 7 in bits 0-5, next to bits 6-7 already set above.
            state |= (byte)((C.b.Length - 1) & 63);
            As.Write(C.b);
            As.SetByte(state, pos); //补全状态字节
            foreach (ACL cD in C.LstC){
                Write(cD);
            }
        }
        else{
            throw new Exception("E3d");
        }
        // Set after the subtree is written; the value is the start offset captured before the
        // state byte.
        C.p = pos;
    }
    #endregion
    #region 改写属性
    //改写k，要求长度不变
    public void RewriteCk(long pos, object k){
        // Overwrites k in place without moving any bytes, so the new value's UTF-8 length must
        // equal the stored length. A missing k, a non-string or a different length throws. Only
        // 255 and 254 store k.
        if (mode == 253){
            throw new Exception("E3e");
        }
        if (k == null){
            throw new Exception("E3f");
        }
        As.Position = pos; //移动位置
        if (mode == 255){
            byte state = As.ReadByte();
            As.Skip(1);
            if ((state & 3) == 1){//01
                As.Skip(As.ReadByte());
            }
            else if ((state & 3) == 2){//10
                As.Skip(As.ReadUInt16());
            }
            else if ((state & 3) == 3){//11
                As.Skip(As.ReadUInt32());
            }
            if ((state & 4) == 4){//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8){//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16){//k
                if (!(k is string)){
                    throw new Exception("E40");
                }
                byte[] k2 = System.Text.Encoding.UTF8.GetBytes(k as string);
                // After the length byte is read, Position is at k's first byte, so Write
                // overwrites exactly those bytes.
                int sizeK = As.ReadByte();
                if (k2.Length != sizeK)
                {
                    throw new Exception("E41");
                }
                As.Write(k2);
            }
            else if ((state & 16) == 0){//没有k
                throw new Exception("E42");
            }
        }
        else if (mode == 254){
            byte state = As.ReadByte();
            if ((state & 1) == 1){//state 00000001,存储了子数量
                As.Skip(1);
            }
            if ((state & 2) == 2){//text
                As.Skip(As.ReadByte());
            }
            if ((state & 4) == 4){//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8){//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16){//k
                if (!(k is string)){
                    throw new Exception("E43");
                }
                byte[] k2 = System.Text.Encoding.UTF8.GetBytes(k as string);
                int sizeK = As.ReadByte();
                if (k2.Length != sizeK)
                {
                    throw new Exception("E44");
                }
                As.Write(k2);
            }
            else if ((state & 16) == 0){//没有k
                throw new Exception("E45");
            }
        }
        else{
            if (mode == 194){
                throw new Exception("Eea");
            }
            if (mode == 10)
            {
                throw new Exception("E47");
            }
            throw new Exception("E48");
        }
    }
    //改写属性l
    public void RewriteCl(long pos, object l){
        if (l == null){
            throw new Exception("E49");
        }
        // Replaces l in the node at pos. String l (255, 254) and float l (253) must keep their
        // size and are overwritten. Vector groups, Ids and Id groups may change size and are
        // spliced with Delete and Insert, which shifts every later offset.
        As.Position = pos; //移动位置
        if (mode == 255){
            byte state = As.ReadByte();
            As.Skip(1);
            if ((state & 3) == 1){//01
                As.Skip(As.ReadByte());
            }
            else if ((state & 3) == 2){//10
                As.Skip(As.ReadUInt16());
            }
            else if ((state & 3) == 3){//11
                As.Skip(As.ReadUInt32());
            }
            if ((state & 4) == 4){//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8){//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16){//k
                As.Skip(As.ReadByte());
            }
            // As with k, the string must keep its UTF-8 byte length and a node without l throws.
            if ((state & 32) == 32){//l
                if (!(l is string)){
                    throw new Exception("E4a");
                }
                byte[] l2 = System.Text.Encoding.UTF8.GetBytes(l as string);
                int sizeL = As.ReadByte();
                if (l2.Length != sizeL)
                {
                    throw new Exception("E4b");
                }
                As.Write(l2);
            }
            else if ((state & 32) == 0){//没有l
                throw new Exception("E4c");
            }
        }
        else if (mode == 254){
            byte state = As.ReadByte();
            if ((state & 1) == 1){//state 00000001,存储了子数量
                As.Skip(1);
            }
            if ((state & 2) == 2){//text
                As.Skip(As.ReadByte());
            }
            if ((state & 4) == 4){//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8){//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16){//k
                As.Skip(As.ReadByte());
            }
            if ((state & 32) == 32){//l
                if (!(l is string)){
                    throw new Exception("E4d");
                }
                byte[] l2 = System.Text.Encoding.UTF8.GetBytes(l as string);
                int sizeL = As.ReadByte();
                if (l2.Length != sizeL)
                {
                    throw new Exception("E4e");
                }
                As.Write(l2);
            }
            else if ((state & 32) == 0){//没有l
                throw new Exception("E4f");
            }
        }
        else if (mode == 253){ //state的二进制，低2位是子数量长度域，随后3位是text、t、n，高3位是float数量或向量组
            byte state = As.ReadByte();
            if ((state & 3) == 1){//存储子数量的长度域
                As.Skip(1);
            }
            else if ((state & 3) == 2){
                As.Skip(2);
            }
            else if ((state & 3) == 3){
                As.Skip(3);
            }
            if ((state & 4) == 4){//text，跳过
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8){//t，跳过
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16){//n，跳过
                As.Skip(As.ReadByte());
            }
            if ((state & 224) == 32){//state == 00100000
                // The float count must match the one already in bits 5-7, since the state byte is
                // not rewritten here.
                if (l is List<float> && (l as List<float>).Count == 1){
                    As.WriteFloat((l as List<float>)[0]);
                }
                else{
                    throw new Exception("E50");
                }
            }
            else if ((state & 224) == 64){//state == 01000000
                if (l is List<float> && (l as List<float>).Count == 2){
                    As.WriteFloat((l as List<float>)[0]);
                    As.WriteFloat((l as List<float>)[1]);
                }
                else{
                    throw new Exception("E51");
                }
            }
            else if ((state & 224) == 96){//state == 01100000
                if (l is List<float> && (l as List<float>).Count == 3){
                    As.WriteFloat((l as List<float>)[0]);
                    As.WriteFloat((l as List<float>)[1]);
                    As.WriteFloat((l as List<float>)[2]);
                }
                else{
                    throw new Exception("E52");
                }
            }
            else if ((state & 224) == 128){//state == 10000000
                if (l is List<float> && (l as List<float>).Count == 4){
                    As.WriteFloat((l as List<float>)[0]);
                    As.WriteFloat((l as List<float>)[1]);
                    As.WriteFloat((l as List<float>)[2]);
                    As.WriteFloat((l as List<float>)[3]);
                }
                else{
                    throw new Exception("E53");
                }
            }
            else if ((state & 224) == 160){//state == 10100000
                if (l is List<float> && (l as List<float>).Count == 5){
                    As.WriteFloat((l as List<float>)[0]);
                    As.WriteFloat((l as List<float>)[1]);
                    As.WriteFloat((l as List<float>)[2]);
                    As.WriteFloat((l as List<float>)[3]);
                    As.WriteFloat((l as List<float>)[4]);
                }
                else{
                    throw new Exception("E54");
                }
            }
            else if ((state & 224) == 192){//state == 11000000
                if (l is List<float> && (l as List<float>).Count == 6){
                    As.WriteFloat((l as List<float>)[0]);
                    As.WriteFloat((l as List<float>)[1]);
                    As.WriteFloat((l as List<float>)[2]);
                    As.WriteFloat((l as List<float>)[3]);
                    As.WriteFloat((l as List<float>)[4]);
                    As.WriteFloat((l as List<float>)[5]);
                }
                else{
                    throw new Exception("E55");
                }
            }
            else if ((state & 224) == 224){//state == 11100000
                if (l is List<List<float>>){
                    // The old group's size is measured by skipping it; that span is then deleted
                    // and the new encoding inserted at the same offset.
                    long posDT = As.Position;
                    As.SkipLstGroupVector();
                    long byteLength = As.Position - posDT;
                    As.Position = posDT;
                    As.Delete(byteLength);
                    As.Insert(ACL.LstGroupVectorToBA(l as List<List<float>>));
                }
                else{
                    throw new Exception("E56");
                }
            }
        }
        else if (mode == 194) {//l是Id
            byte state = As.ReadByte();
            if ((state & 64) == 64) {//子数量存储
                As.Skip(1);
            }
            // An Id's encoded size can vary, so the new encoding is compared with the old size:
            // the same size overwrites, otherwise the old bytes are deleted and the new ones
            // inserted.
            if ((state & 128) == 128){
                //原先已保存的格式
                byte[] needL = ACL.IdToBA((uint)l);
                long posL = As.Position;//进来位置
                As.SkipId();
                long oldLSize = As.Position - posL;
                As.Position = posL;
                if (oldLSize == needL.Length){
                    As.Write(needL);
                }
                else{
                    As.Delete(oldLSize);
                    As.Insert(needL);
                }
            }
            else {
                //原先没l
                As.Insert(ACL.IdToBA((uint)l));
                // With no Id yet, it is inserted right after the optional count byte, which is
                // where Write places it, and bit 7 is set. The state is patched at pos because
                // only bytes after it moved.
                state |= 128;
                As.SetByte(state, pos);
            }
        }
        else if (mode == 10) {//l是Id组
            byte state = As.ReadByte();
            if ((state & 64) == 64) {//子数量存储
                As.Skip(1);
            }
            if ((state & 128) == 128) {
                //原先已保存的格式
                long posL = As.Position;//进来位置
                // Layout 10 always deletes and reinserts the group, whether or not its size
                // changed; with no l yet it is inserted after the optional count byte and bit 7 is
                // set.
                As.SkipLstGroupId();
                long oldLSize = As.Position - posL;
                As.Position = posL;
                As.Delete(oldLSize);
                As.Insert(ACL.LstGroupIdToBA(l as List<List<uint>>));
            }
            else {
                //原先没l
                As.Insert(ACL.LstGroupIdToBA(l as List<List<uint>>));
                state |= 128;
                As.SetByte(state, pos);
            }
        }
        else{
            throw new Exception("E5b");
        }
    }
    //改写已经存在的b，长度变化时同时调整长度域与状态字节
    public void RewriteCb(long pos, byte[] b){
        // Replaces an existing b with new content. Layouts 255 and 254 resize its length field as
        // needed, and 194 and 10 rewrite the length bits. A node with no b throws, as do layout
        // 253 and null.
        if (mode == 253){
            throw new Exception("E5c");
        }
        if (b == null){
            throw new Exception("E5d");
        }
        As.Position = pos; //移动位置
        if (mode == 255){
            if (b.LongLength >= 4294967296){
                throw new Exception("E5e");
            }
            byte state = As.ReadByte();
            As.Skip(1);
            if ((state & 3) == 1){//01
                As.Skip(As.ReadByte());
            }
            else if ((state & 3) == 2){//10
                As.Skip(As.ReadUInt16());
            }
            else if ((state & 3) == 3){//11
                As.Skip(As.ReadUInt32());
            }
            if ((state & 4) == 4){//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8){//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16){//k
                As.Skip(As.ReadByte());
            }
            if ((state & 32) == 32){//l
                As.Skip(As.ReadByte());
            }
            // lengthPos marks b's length field. After reading it, Position is at the data, where
            // the old bytes are deleted and the new ones inserted before the field itself is
            // resized.
            long oldLength = 0;
            long lengthPos = As.Position;
            long newLength = b.Length;
            // Example: old 200 bytes with a one-byte field and new 300 bytes. 200 are deleted and
            // 300 inserted, one byte is inserted at lengthPos to widen the field, 300 is stored as
            // UInt16, and bits 6-7 change from 64 to 128.
            if ((state & 192) == 64){//原长度域1字节
                oldLength = As.ReadByte();//读原数据长
                As.Delete(oldLength);
                As.Insert(b);
                if (newLength < 256){
                    As.Position = lengthPos;
                    As.SetByte((byte)newLength);
                }
                else if (newLength < 65536){//长度域变为2字节

                    // Masking with 63 clears bits 6-7 but keeps the text, t, n, k and l flags.
                    state &= 63;

                    state |= 128;

                    As.Position = lengthPos;
                    As.Insert(1);
                    As.SetUInt16((ushort)newLength);
                }
                else if (newLength < 4294967296){//长度域变为4字节
                    state &= 63;
                    state |= 192;

                    As.Position = lengthPos;
                    As.Insert(3);
                    As.SetUInt32((uint)newLength);
                }
            }
            else if ((state & 192) == 128){//原长度域2字节
                // Shrinking from a 2-byte field drops one byte at lengthPos; growing to 4 bytes
                // inserts two.
                oldLength = As.ReadUInt16();
                As.Delete(oldLength);
                As.Insert(b);
                if (newLength < 256){

                    state &= 63;
                    state |= 64;

                    As.Position = lengthPos;
                    As.Delete(1);
                    As.SetByte((byte)newLength);
                }
                else if (newLength < 65536){

                    As.Position = lengthPos;
                    As.SetUInt16((ushort)newLength);
                }
                else if (newLength < 4294967296){
                    state &= 63;
                    state |= 192;

                    As.Position = lengthPos;
                    As.Insert(2);
                    As.SetUInt32((uint)newLength);
                }
            }
            else if ((state & 192) == 192){//原长度域4字节
                oldLength = As.ReadUInt32();
                As.Delete(oldLength);
                As.Insert(b);
                // From a 4-byte field, shrinking to one or two bytes deletes three or two bytes at
                // lengthPos.
                if (newLength < 256){
                    state &= 63;
                    state |= 64;

                    As.Position = lengthPos;
                    As.Delete(3);
                    As.SetByte((byte)newLength);
                }
                else if (newLength < 65536){
                    state &= 63;
                    state |= 128;

                    As.Position = lengthPos;
                    As.Delete(2);
                    As.SetUInt16((ushort)newLength);
                }
                else if (newLength < 4294967296){

                    As.Position = lengthPos;
                    As.SetUInt32((uint)newLength);
                }
            }
            else{
                throw new Exception("E5f");
            }
            // The state byte lies before every spliced byte, so pos still points at it.
            As.SetByte(state, pos); //补全状态字节
        }
        else if (mode == 254){
            byte state = As.ReadByte();
            if ((state & 1) == 1){//state 00000001,存储了子数量
                As.Skip(1);
            }
            if ((state & 2) == 2){//text
                As.Skip(As.ReadByte());
            }
            if ((state & 4) == 4){//t
                As.Skip(As.ReadByte());
            }
            if ((state & 8) == 8){//n
                As.Skip(As.ReadByte());
            }
            if ((state & 16) == 16){//k
                As.Skip(As.ReadByte());
            }
            if ((state & 32) == 32){//l
                As.Skip(As.ReadByte());
            }
            if (b.LongLength >= 4294967296){
                throw new Exception("E60");
            }
            long oldLength = 0;
            long lengthPos = As.Position;
            long newLength = b.Length;
            if ((state & 192) == 64){//原长度域1字节
                oldLength = As.ReadByte();//读原数据长
                As.Delete(oldLength);
                As.Insert(b);
                if (newLength < 256){
                    As.Position = lengthPos;
                    As.SetByte((byte)newLength);
                }
                else if (newLength < 65536){//长度域变为2字节

                    state &= 63;

                    state |= 128;

                    As.Position = lengthPos;
                    As.Insert(1);
                    As.SetUInt16((ushort)newLength);
                }
                else if (newLength < 4294967296){//长度域变为4字节
                    state &= 63;
                    state |= 192;

                    As.Position = lengthPos;
                    As.Insert(3);
                    As.SetUInt32((uint)newLength);
                }
            }
            else if ((state & 192) == 128){//原长度域2字节
                oldLength = As.ReadUInt16();
                As.Delete(oldLength);
                As.Insert(b);
                if (newLength < 256){

                    state &= 63;
                    state |= 64;

                    As.Position = lengthPos;
                    As.Delete(1);
                    As.SetByte((byte)newLength);
                }
                else if (newLength < 65536){

                    As.Position = lengthPos;
                    As.SetUInt16((ushort)newLength);
                }
                else if (newLength < 4294967296){
                    state &= 63;
                    state |= 192;

                    As.Position = lengthPos;
                    As.Insert(2);
                    As.SetUInt32((uint)newLength);
                }
            }
            else if ((state & 192) == 192){//原长度域4字节
                oldLength = As.ReadUInt32();
                As.Delete(oldLength);
                As.Insert(b);
                if (newLength < 256){
                    state &= 63;
                    state |= 64;

                    As.Position = lengthPos;
                    As.Delete(3);
                    As.SetByte((byte)newLength);
                }
                else if (newLength < 65536){
                    state &= 63;
                    state |= 128;

                    As.Position = lengthPos;
                    As.Delete(2);
                    As.SetUInt16((ushort)newLength);
                }
                else if (newLength < 4294967296){

                    As.Position = lengthPos;
                    As.SetUInt32((uint)newLength);
                }
            }
            else{
                throw new Exception("E61");
            }
            As.SetByte(state, pos); //补全状态字节
        }
        else if (mode == 194) {//b长度1-8192
            if (b.Length > 8192 || b.Length == 0){
                throw new Exception("Edf");
            }
            byte state = As.ReadByte();
            if ((state & 64) == 64) {//子数量存储
                As.Skip(1);
            }
            if ((state & 128) == 128) {//l的Id
                As.SkipId();
            }
            int oldLength = state & 31;
            if ((state & 32) == 32) {//说明内容数组长度大于32
                oldLength |= (As.ReadByte() << 5);
            }
            // The old length is decoded as in Read, from the state's low bits and the optional
            // high byte.
            oldLength += 1;
            //主要数据[节点ID所在]
            if (oldLength == b.Length) {//长度不变，直接覆盖
                // Equal length needs no header change, so the data is overwritten in place.
                As.Write(b);
            }
            else if (b.Length < 33) {//新长度1-32，不需要长度高位字节
                // A new b of 1-32 bytes needs no high byte. When the old one had none either, only
                // the data and the low bits change.
                if (oldLength < 33) {
                    As.Delete(oldLength);
                    As.Insert(b);
                    state &= 224; //11100000
                    state |= (byte)((b.Length - 1) & 31);
                    As.SetByte(state, pos);
                }
                else {
                    // The old high byte sits just before the data, so Position steps back onto it
                    // and both are deleted. Masking with 192 keeps only the count and Id flags,
                    // clearing bit 5.
                    As.Position -= 1;
                    As.Delete(oldLength + 1);//连同长度高位字节一起删除
                    As.Insert(b);
                    state &= 192;
                    state |= (byte)((b.Length - 1) & 31);
                    As.SetByte(state, pos);
                }
            }
            else {//长度大于32则要占用额外1个字节
                // Growing past 32 bytes from a short b: the new high byte and the data are
                // inserted together at the old data start, and bit 5 is set.
                if (oldLength < 33) {
                    As.Delete(oldLength);
                    List<byte> std = new List<byte>();
                    std.Add((byte)((b.Length - 1) >> 5));
                    std.AddRange(b);
                    As.Insert(std.ToArray());
                    state &= 224; //11100000
                    state |= 32; //00100000 有长度高位字节
                    state |= (byte)((b.Length - 1) & 31);
                    As.SetByte(state, pos);
                }
                else {
                    // Both old and new exceed 32 bytes: the data is replaced, and the high byte
                    // and low bits are rewritten for the new length.
                    As.Delete(oldLength);
                    As.Insert(b);
                    state &= 224; //11100000
                    state |= (byte)((b.Length - 1) & 31);
                    As.SetByte((byte)((b.Length - 1) >> 5), As.Position - 1);
                    As.SetByte(state, pos);
                }
            }
        }
        else if (mode == 10) {//b长度1-64
            if (b.Length > 64 || b.Length == 0){
                throw new Exception("E63");
            }
            byte state = As.ReadByte();
            if ((state & 64) == 64) {//子数量存储
                As.Skip(1);
            }
            if ((state & 128) == 128) {//l的Id组
                As.SkipLstGroupId();
            }
            int oldLength = state & 63; //移除state的64,128
            oldLength += 1;
            //主要数据[节点ID所在]
            if (oldLength == b.Length) {//长度不变，直接覆盖
                As.Write(b);
            }
            else {
                // Length lives only in bits 0-5, so splicing the data and patching the state is
                // enough; masking with 192 keeps the count and l flags.
                As.Delete(oldLength);
                As.Insert(b);
                state &= 192; //11000000
                state |= (byte)((b.Length - 1) & 63);
                As.SetByte(state, pos);
            }
        }
        else {
            throw new Exception("E64");
        }
    }
    #endregion
    #region 独特新节点插入删除
    //把C的属性（不含子级）转为字节，插入到指定位置，返回插入的字节数
    public long Insert(ACL C, long p){
        // Writes only C's own fields at p and returns how many bytes were added. The header is
        // produced with one placeholder child, so its count field claims one child. Since no child
        // bytes are inserted, the node that already started at p becomes the new node's child. C
        // itself is changed: its children are cleared and the placeholder is added.
        if (C == null){
            throw new Exception("E65");
        }
        C.LstC.Clear();//去除子级
        byte[] bTemp = null;
        // Layouts 194 and 10 reject an empty b, so the placeholder carries one byte there.
        if (mode == 194 || mode == 10){
            C.C = new ACL() { b = new byte[1] };
            CKBL ckbChild = new CKBL(new ACL() { b = new byte[1] }, mode);
            CKBL ckbC = new CKBL(C, mode);
            ckbC.As.Position = 0;
            // Both buffers end in the same mode byte, and ckbC ends with the placeholder's bytes,
            // so their length difference is exactly C's header. Example: a 6-byte header and a
            // 3-byte placeholder give ckbC length 10 and ckbChild length 4, so 6 bytes are read.
            bTemp = ckbC.As.Read(ckbC.Length() - ckbChild.Length());
        }
        else{
            C.C = new ACL();
            CKBL ckbChild = new CKBL(new ACL(), mode);
            CKBL ckbC = new CKBL(C, mode);
            ckbC.As.Position = 0;
            bTemp = ckbC.As.Read(ckbC.Length() - ckbChild.Length());
        }
        As.Position = p; //移动位置
        As.Insert(bTemp); //插入数组
        return bTemp.Length;
    }
    //把C的树作为pParent节点的最后一个子节点加入，返回新节点的结束位置
    public long Add(ACL C, long pParent){
        // Appends C's whole subtree as the last child of pParent. It is serialized on its own,
        // stripped of its mode byte, and inserted where Skip ends pParent's subtree, then the
        // parent's child count is raised. Layout 253 is refused.
        if (mode == 253){
            throw new Exception("E66");
        }
        if (C == null){
            throw new Exception("E67");
        }
        CKBL ckbC = new CKBL(C, mode);
        //去掉最后一个mode字节
        ckbC.As.Position = 0;
        // The standalone buffer's trailing mode byte must not land inside this buffer, so one byte
        // less is taken.
        byte[] temp = ckbC.As.Read(ckbC.As.Length - 1);
        As.Position = pParent; //指定插入点
        if (mode == 255){
            // In 255 the count is always the byte after the state, at pParent + 1.
            int countChild = As.GetByte(pParent + 1);//子数量
            countChild++;
            if (countChild > 255){
                throw new Exception("E68");
            }
            // Skip runs while the old count is still stored, so it stops after the existing
            // children and the new child goes last.
            Skip(pParent);
            As.Insert(temp);
            As.SetByte((byte)countChild, (pParent + 1)); //写入新的子数量
            return As.Position; //返回新插入节点的结束位置
        }
        else if (mode == 254){
            byte state = As.ReadByte();
            int countChild = 0;
            if ((state & 1) == 1){//已有子数量
                // The stored value is count minus one, so stored plus one is both the old count
                // and the new stored value. Example: 3 children store 2; after adding, 3 is
                // written, meaning 4. posChild, taken after GetByte, is where that value goes.
                countChild = As.GetByte() + 1;
                if (countChild > 255){
                    throw new Exception("E69");
                }
                long posChild = As.Position;
                Skip(pParent);
                As.Insert(temp);
                As.SetByte((byte)countChild, posChild);
                return As.Position; //返回新插入节点的结束位置
            }
            else{//原先没有子节点
                // With no count byte yet, the child is inserted first while the header still says
                // zero children, so Skip stops at the parent's own end. Only then is the count
                // byte 0, meaning one child, inserted after the state and bit 0 set.
                long savePos = As.Position;
                Skip(pParent);
                As.Insert(temp);
                long nowPos = As.Position;
                As.Position = savePos;
                As.Insert(new byte[] { (byte)countChild });
                As.SetByte((byte)(state | 1), pParent);
                // The count byte lies before the new child, shifting its end by one.
                return nowPos + 1;//前面插入了子数量字节，所以结束位置加1
            }
        }
        else if (mode == 194) {
            byte state = As.ReadByte();
            int CountChild = 0;
            if ((state & 64) == 64) {
                CountChild = As.GetByte() + 1;
                if (CountChild > 255) {
                    throw new Exception("Eeb");
                }
                long posChild = As.Position;
                Skip(pParent);
                As.Insert(temp);
                As.SetByte((byte)CountChild, posChild);
                return As.Position;
            }
            else {//原先没有子节点
                // Same steps as 254, with bit 6 as the count flag.
                long savePos = As.Position;
                Skip(pParent);
                As.Insert(temp);
                long nowPos = As.Position;
                As.Position = savePos;
                As.Insert(new byte[] { (byte)CountChild });
                As.SetByte((byte)(state | 64), pParent);
                return nowPos + 1;
            }
        }
        else if (mode == 10) {
            byte state = As.ReadByte();
            int CountChild = 0;
            if ((state & 64) == 64) {
                CountChild = As.GetByte() + 1;
                if (CountChild > 255) {
                    throw new Exception("E6b");
                }
                long posChild = As.Position;
                Skip(pParent);
                As.Insert(temp);
                As.SetByte((byte)CountChild, posChild);
                return As.Position;
            }
            else {//原先没有子节点
                long savePos = As.Position;
                Skip(pParent);
                long nowPos = As.Position;
                As.Insert(temp);
                As.Position = savePos;
                As.Insert(new byte[] { (byte)CountChild });
                As.SetByte((byte)(state | 64), pParent);
                return nowPos + 1;
            }
        }
        throw new Exception("E6c");
    }
    //删除pParent下位于posDel的子节点，返回删除的字节数
    public long Delete(long pParent, long posDel){
        // Removes the whole subtree at posDel, whose size Skip measures, and lowers pParent's
        // child count. A posDel of -1, as GetPosByTextType returns for no match, does nothing and
        // returns 0. Removing a last child in 254, 194 and 10 also removes the count byte and
        // clears its flag. The return value counts subtree bytes only, not a removed count byte.
        if (mode == 253){
            throw new Exception("E6d");
        }
        if (posDel == -1){
            return 0;
        }
        As.Position = pParent;
        if (mode == 255){
            // In 255 a zero count throws, as there is no child to delete.
            byte countChild = As.GetByte(pParent + 1);
            if (countChild == 0){ //没有子节点
                throw new Exception("E6e");
            }
            Skip(posDel);
            long length = As.Position - posDel; //得到任意AC节点长度
            As.Position = posDel;
            As.Delete(length);
            countChild--;
            As.SetByte(countChild, (pParent + 1)); //写入新的子数量
            return length;
        }
        else if (mode == 254){
            byte state = As.ReadByte();
            int countChild = 0;
            if ((state & 1) == 1){
                long posState = As.Position;
                countChild = As.GetByte();
                // A stored 0 means the only child is going. The child is deleted first because it
                // lies after the count byte, so posState is still valid when that byte is removed;
                // masking with 254 clears bit 0.
                if (countChild == 0){
                    Skip(posDel);
                    long length = As.Position - posDel; //得到任意AC节点长度
                    As.Position = posDel;
                    As.Delete(length);
                    As.Position = posState;
                    As.Delete(1);
                    As.SetByte((byte)(state & 254), pParent);
                    return length;
                }
                else{
                    Skip(posDel);
                    long length = As.Position - posDel; //得到任意AC节点长度
                    As.Position = posDel;
                    As.Delete(length);
                    As.Position = posState;
                    // Otherwise the stored count minus one goes back into the same byte.
                    As.WriteByte((byte)(countChild - 1));
                    return length;
                }
            }
            else{
                throw new Exception("E6e");
            }
        }
        else if (mode == 194){
            byte state = As.ReadByte();
            int countChild = 0;
            if ((state & 64) == 64) {
                long posState = As.Position;
                countChild = As.GetByte();
                if (countChild == 0) {
                    Skip(posDel);
                    long length = As.Position - posDel; //得到任意AC节点长度
                    As.Position = posDel;
                    As.Delete(length);
                    As.Position = posState;
                    As.Delete(1);
                    // Masking with 191 clears bit 6, the count flag in 194 and 10.
                    As.SetByte((byte)(state & 191), pParent);
                    return length;
                }
                else {
                    Skip(posDel);
                    long length = As.Position - posDel; //得到任意AC节点长度
                    As.Position = posDel;
                    As.Delete(length);
                    As.Position = posState;
                    As.WriteByte((byte)(countChild - 1));
                    return length;
                }
            }
            else {
                throw new Exception("Eec");
            }
        }
        else if (mode == 10) {
            byte state = As.ReadByte();
            int countChild = 0;
            if ((state & 64) == 64){
                long posState = As.Position;
                countChild = As.GetByte();
                if (countChild == 0) {
                    Skip(posDel);
                    long length = As.Position - posDel; //得到任意AC节点长度
                    As.Position = posDel;
                    As.Delete(length);
                    As.Position = posState;
                    As.Delete(1);
                    As.SetByte((byte)(state & 191), pParent);
                    return length;
                }
                else {
                    Skip(posDel);
                    long length = As.Position - posDel; //得到任意AC节点长度
                    As.Position = posDel;
                    As.Delete(length);
                    As.Position = posState;
                    As.WriteByte((byte)(countChild - 1));
                    return length;
                }
            }
            else {
                throw new Exception("E70");
            }
        }
        // Reached only for layouts with no branch above.
        throw new Exception("E71");
    }
    //删除指定节点的全部子节点
    public void ClearLst(long pParent){
        // Deletes from the last child back to the first: removing later bytes never moves earlier
        // ones, so the remaining offsets stay valid.
        List<long> all = GetLstPos(pParent);
        if (all.Count > 0)
        {
            all.Reverse();//从后往前删除
            foreach (long pDel in all)
            {
                Delete(pParent, pDel);
            }
        }
    }
    #endregion
    #region 私有辅助方法
    /// <summary>
    /// The mode is the buffer's final byte; an empty stream throws.
    /// </summary>
    byte GetMode(){
        if (As.Length == 0){
            throw new Exception("E72");
        }
        return As.GetByte(As.Length - 1);
    }
    #endregion

    /// <summary>
    /// Disposes the stream, including one shared through a constructor, and drops the reference. A
    /// second call does nothing, but other methods then fail on the null stream.
    /// </summary>
    public void Dispose() {
        if(As != null) {
            As.Dispose();
            As = null;
        }
    }
}
