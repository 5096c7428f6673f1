MODULE Conveyor
  VAR num nParts:=0;

  PROC FeedPart()
    Incr nParts;
    TPWrite "Part fed";
    WaitTime 0.2;
  ENDPROC
ENDMODULE
