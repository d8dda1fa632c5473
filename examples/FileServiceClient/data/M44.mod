MODULE M44
    PROC mainM44()
        PaintL [[100,250,0],[1,0,0,0],[0,0,-1,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]],v1000,z50,tUserTool0;
        SetBrush 2 \y:=120;
    ENDPROC
ENDMODULE
